/*
 * Shows recently viewed releases as rows with a title and a cover image loaded through Picasso.
 * The cover is chosen in steps: the first portrait cover, else the release's first cover, else the
 * placeholder drawable alone. Row taps and long taps are forwarded as ItemClick and ItemLongClick,
 * carrying the row's current adapter position in the ViewStat list.
 */
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Linq;
using Nordador.Models;
using Square.Picasso;

namespace Nordador.Adapters
{
    class RecentsAdapter : RecyclerView.Adapter
    {
        public event EventHandler<RecentsAdapterClickEventArgs> ItemClick;
        public event EventHandler<RecentsAdapterClickEventArgs> ItemLongClick;

        /// <summary>
        /// The same list the caller passed in; it is not copied.
        /// </summary>
        List<ViewStat> items;

        public RecentsAdapter(List<ViewStat> data)
        {
            items = data;
        }

        // Create new views (invoked by the layout manager)
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = LayoutInflater.From(parent.Context).
                        Inflate(Resource.Layout.recents_item, parent, false);

            var vh = new RecentsAdapterViewHolder(itemView, OnClick, OnLongClick);
            return vh;
        }

        // Replace the contents of a view (invoked by the layout manager)
        public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
        {
            var item = items[position];

            // Replace the contents of the view with that element
            var holder = viewHolder as RecentsAdapterViewHolder;
            // Each ViewStat must have a Release with a Title and a Covers list, because Covers is
            // read without a null check.
            holder.TitleView.Text = item.Release.Title;
            // With no covers the placeholder is loaded, so a recycled row does not keep the
            // previous title's picture.
            if (item.Release.Covers.Count > 0)
            {
                // Portrait covers are preferred. With covers [Landscape, Portrait] the second one
                // loads; with [Landscape, Square] the else branch loads the first.
                var cover = item.Release.Covers.FirstOrDefault(x => x.Orientation == Models.Orientation.Portrait);
                if (cover != null)
                {
                    var picasso = Picasso.With(holder.ScreenshotView.Context);
                    // Picasso.With returns a shared instance, so turning logging on here affects
                    // every later load through it, not just this row.
                    picasso.LoggingEnabled = true;
                    picasso
                        .Load("https://cdn.media.example/media/covers/" + cover.Thumbnail)
                        .Placeholder(Resource.Drawable.placeholder_rectangle)
                        .Into(holder.ScreenshotView);
                }
                else
                {
                    // Covers is non-empty in this branch, so index 0 always exists.
                    Picasso.With(holder.ScreenshotView.Context)
                        .Load("https://cdn.media.example/media/covers/" + item.Release.Covers[0].Thumbnail)
                        .Placeholder(Resource.Drawable.placeholder_rectangle)
                        .Into(holder.ScreenshotView);
                }
            }
            else
            {
                // Loading the drawable itself through Picasso also cancels any earlier request
                // still bound to this ImageView.
                Picasso.With(holder.ScreenshotView.Context)
                    .Load(Resource.Drawable.placeholder_rectangle)
                    .Into(holder.ScreenshotView);
            }
        }

        public override int ItemCount
        {
            get { return items.Count; }
        }

        void OnClick(RecentsAdapterClickEventArgs args) => ItemClick?.Invoke(this, args);
        void OnLongClick(RecentsAdapterClickEventArgs args) => ItemLongClick?.Invoke(this, args);
    }

    public class RecentsAdapterViewHolder : RecyclerView.ViewHolder
    {
        public TextView TitleView { get; set; }
        public ImageView ScreenshotView { get; set; }

        public RecentsAdapterViewHolder(View itemView, Action<RecentsAdapterClickEventArgs> clickListener,
                            Action<RecentsAdapterClickEventArgs> longClickListener) : base(itemView)
        {
            TitleView = itemView.FindViewById<TextView>(Resource.Id.title);
            ScreenshotView = itemView.FindViewById<ImageView>(Resource.Id.iv_screenshot);

            // Position is read from AdapterPosition at tap time, so it matches the row currently
            // shown even after recycling.
            itemView.Click += (sender, e) => clickListener(new RecentsAdapterClickEventArgs { View = itemView, Position = base.AdapterPosition });
            itemView.LongClick += (sender, e) => longClickListener(new RecentsAdapterClickEventArgs { View = itemView, Position = base.AdapterPosition });
        }
    }

    public class RecentsAdapterClickEventArgs : EventArgs
    {
        public View View { get; set; }
        public int Position { get; set; }
    }
}
