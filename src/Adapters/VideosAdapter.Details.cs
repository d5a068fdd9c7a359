using Android.Views;
using AndroidX.RecyclerView.Widget;
using Android.Widget;
using Newtonsoft.Json;
using System;
using Nordador.Models;

namespace Nordador.Adapters
{
    /// <summary>
    /// Lists the videos of one channel; release and authorized are kept so each row has what it
    /// needs to decide playback.
    /// </summary>
    partial class VideosAdapter
    {
        void BindDetails(VideosAdapterViewHolder holder, Video video)
        {
            // Duration is shown as it arrives, inside brackets, for example "(42:10)".
            holder.DurationView.Text = "(" + video.Duration + ")";

            // A negative value means unset: the episode number wins, the ranking is used when
            // there is none, and -1 hides the label.
            var episode = video.EpisodeNumber >= 0 ? video.EpisodeNumber : video.Ranking >= 0 ? video.Ranking : -1;
            if (episode >= 0)
            {
                holder.EpisodeView.Text = episode.ToString() + ".";
                holder.EpisodeView.Visibility = ViewStates.Visible;
            }
            else
            {
                // The label is hidden here and shown again above, so a recycled holder that was
                // hidden shows the number of a later row that has one.
                holder.EpisodeView.Visibility = ViewStates.Invisible;
            }
        }

        public override int ItemCount
        {
            get
            {
                // A null channel gives an empty list instead of throwing.
                if (channel != null)
                    return channel.Videos.Count;
                return 0;
            }
        }
    }

    public partial class VideosAdapterViewHolder
    {
        public TextView DurationView { get; set; }
        public TextView EpisodeView { get; set; }
    }
}
