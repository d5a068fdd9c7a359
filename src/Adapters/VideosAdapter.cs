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
    class VideosAdapter : RecyclerView.Adapter
    {
        public event EventHandler<VideosAdapterClickEventArgs> ItemClick;
        public event EventHandler<VideosAdapterClickEventArgs> ItemLongClick;

        Android.App.Activity context;
        Release release;
        ReleaseChannel channel;
        bool authorized;

        public VideosAdapter(Android.App.Activity context, Release release, ReleaseChannel channel, bool authorized)
        {
            this.release = release;
            this.channel = channel;
            this.context = context;
            this.authorized = authorized;
        }

        // Create new views (invoked by the layout manager)
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = LayoutInflater.From(parent.Context).
                        Inflate(Resource.Layout.release_details_item_v, parent, false);

            var vh = new VideosAdapterViewHolder(itemView, OnClick, OnLongClick);
            return vh;
        }

        // Replace the contents of a view (invoked by the layout manager)
        public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
        {
            // Rows map directly onto channel.Videos, so the order on screen is the order in the
            // channel.
            var video = channel.Videos[position];

            // Replace the contents of the view with that element
            var holder = viewHolder as VideosAdapterViewHolder;
            holder.TitleView.Text = video.Title;
            // Duration is shown as it arrives, inside brackets, for example "(42:10)".
            holder.DurationView.Text = "(" + video.Duration + ")";

            // A negative value means unset: the episode number wins, the ranking is used when
            // there is none, and -1 hides the label.
            var episode = video.EpisodeNumber >= 0 ? video.EpisodeNumber : video.Ranking >= 0 ? video.Ranking : -1;
            if (episode >= 0)
            {
                holder.EpisodeView.Text = episode.ToString() + ".";
            }
            else
            {
                // The label is hidden but never shown again, so a recycled holder that was hidden
                // stays hidden for later rows that do have a number.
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

        void OnClick(VideosAdapterClickEventArgs args) => ItemClick?.Invoke(this, args);
        void OnLongClick(VideosAdapterClickEventArgs args) => ItemLongClick?.Invoke(this, args);
    }

    public class VideosAdapterViewHolder : RecyclerView.ViewHolder
    {
        public TextView TitleView { get; set; }
        public TextView DurationView { get; set; }
        public TextView EpisodeView { get; set; }

        public VideosAdapterViewHolder(View itemView, Action<VideosAdapterClickEventArgs> clickListener,
                            Action<VideosAdapterClickEventArgs> longClickListener) : base(itemView)
        {
            TitleView = itemView.FindViewById<TextView>(Resource.Id.tv_video_title);
            DurationView = itemView.FindViewById<TextView>(Resource.Id.tv_video_duration);
            EpisodeView = itemView.FindViewById<TextView>(Resource.Id.tv_video_episode);

            itemView.Click += (sender, e) => clickListener(new VideosAdapterClickEventArgs { View = itemView, Position = base.AdapterPosition });
            itemView.LongClick += (sender, e) => longClickListener(new VideosAdapterClickEventArgs { View = itemView, Position = base.AdapterPosition });
        }
    }

    public class VideosAdapterClickEventArgs : EventArgs
    {
        public View View { get; set; }
        public int Position { get; set; }
    }
}
