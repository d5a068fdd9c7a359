/*
 * Displays a fixed array of releases in a RecyclerView. The layout manager calls
 * OnCreateViewHolder to inflate a releases_cell and wrap it in a ReleasesAdapterViewHolder, then
 * calls OnBindViewHolder to fill that holder for a position. Binding loads a cover thumbnail with
 * Picasso from a URL built from the cover's Thumbnail, and shows a new-episodes badge on series
 * that have recent uploads. Taps and long presses flow from the holder's handlers into OnClick and
 * OnLongClick, which raise ItemClick and ItemLongClick with the cell's view and current position.
 */
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Square.OkHttp3;
using Square.Picasso;
using Nordador.Models;
using System;
using System.Linq;

namespace Nordador.Adapters
{
    class ReleasesAdapter : RecyclerView.Adapter, Picasso.IListener
    {
        /// <summary>
        /// Indexed directly by adapter position, so its length must match ItemCount, which reads
        /// it.
        /// </summary>
        Release[] items;
        Context context;

        public event EventHandler<ReleasesAdapterClickEventArgs> ItemClick;
        public event EventHandler<ReleasesAdapterClickEventArgs> ItemLongClick;

        OkHttpClient client = new OkHttpClient();

        public ReleasesAdapter(Context context, Release[] data)
        {
            this.context = context;
            items = data;
        }

        // Create new views (invoked by the layout manager)
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Inflate the cell layout:
            View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.releases_cell, parent, false);

            // Create a ViewHolder to find and hold these view references, and 
            // register OnClick with the view holder:
            ReleasesAdapterViewHolder vh = new ReleasesAdapterViewHolder(itemView, OnClick, OnLongClick);
            return vh;
        }

        // Replace the contents of a view (invoked by the layout manager)
        public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
        {
            Release release = items[position];
            // Holders always come from OnCreateViewHolder; any other holder type would make vh
            // null and throw on the first property access.
            ReleasesAdapterViewHolder vh = viewHolder as ReleasesAdapterViewHolder;

            // Load the cover image:
            if (release.Covers.Count > 0)
            {
                // Prefers a portrait cover; when none exists the first cover of any orientation is
                // used instead, and a release with no covers gets the empty cover below.
                var cover = release.Covers.FirstOrDefault(x => x.Orientation == Orientation.Portrait);

                if (cover != null)
                {
                    var picasso = Picasso.With(context);
                    picasso.LoggingEnabled = true;
                    picasso
                        .Load("https://cdn.videoservice.example/media/covers/" + cover.Thumbnail)
                        .Placeholder(Resource.Drawable.background_empty_cover)
                        .Into(vh.CoverView);
                } else
                {
                    Picasso
                        .With(context)
                        .Load("https://cdn.videoservice.example/media/covers/" + release.Covers[0].Thumbnail)
                        .Placeholder(Resource.Drawable.background_empty_cover)
						.Into(vh.CoverView);
                }
            }
            else
            {
                // Loading the empty cover through Picasso, not setting it directly, lets Picasso
                // replace any pending request on this recycled ImageView.
                Picasso.With(context).Load(Resource.Drawable.background_empty_cover).Into(vh.CoverView);
            }

            // Reset first because holders are recycled; otherwise a badge shown for an earlier
            // series would stay visible on this release.
            vh.NewEpisodesView.Visibility = ViewStates.Gone;
            if (release.ReleaseType == ReleaseType.Series)
            {
                // Counts videos from every channel uploaded within the last seven days, so an
                // upload three days ago shows the badge and one eight days ago does not.
                if (release.Channels.SelectMany(x => x.Videos).Where(x => x.UploadDate > DateTime.UtcNow.AddDays(-7)).Count() > 0)
                {
                    vh.NewEpisodesView.Visibility = ViewStates.Visible;
                }
            }
        }

        public override int ItemCount
        {
            get { return items.Length; }
        }

        void OnClick(ReleasesAdapterClickEventArgs args)
        {
            // Null when nothing has subscribed, so raising without the check would throw.
            if (ItemClick != null)
                ItemClick(this, args);
        }

        void OnLongClick(ReleasesAdapterClickEventArgs args)
        {
            if (ItemLongClick != null)
                ItemLongClick(this, args);
        }

        public void OnImageLoadFailed(Picasso picasso, Android.Net.Uri uri, Java.Lang.Exception exception)
        {
            // Logs only the stack trace, under the tag "Nordador".
            Android.Util.Log.Debug("Nordador", exception.StackTrace);
        }
    }

    public class ReleasesAdapterViewHolder : RecyclerView.ViewHolder
    {
        public ImageView CoverView { get; set; }
        public TextView NewEpisodesView { get; set; }

        public ReleasesAdapterViewHolder(View itemView, Action<ReleasesAdapterClickEventArgs> clickListener, Action<ReleasesAdapterClickEventArgs> longClickListener) : base(itemView)
        {
            CoverView = itemView.FindViewById<ImageView>(Resource.Id.coverView);
            NewEpisodesView = itemView.FindViewById<TextView>(Resource.Id.newEpisodesView);
            // AdapterPosition is read when the click happens, not when the holder is built, so the
            // position stays correct after the holder is rebound to another item.
            itemView.Click += (sender, e) => clickListener(new ReleasesAdapterClickEventArgs { View = itemView, Position = AdapterPosition });
            itemView.LongClick += (sender, e) => longClickListener(new ReleasesAdapterClickEventArgs { View = itemView, Position = AdapterPosition });
        }
    }

    public class ReleasesAdapterClickEventArgs : EventArgs
    {
        public View View { get; set; }
        public int Position { get; set; }
        public int ParentPosition { get; set; }
    }
}
