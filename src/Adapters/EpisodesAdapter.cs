/*
 * Shows a list of videos in a RecyclerView, each row holding the video's title and a thumbnail
 * fetched from an address built from its Filename. OnCreateViewHolder inflates the rows and
 * OnBindViewHolder fills them. Taps are passed on through the ItemClick and ItemLongClick events
 * with the row's current position.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Nordador.Models;

namespace Nordador.Adapters
{
    class EpisodesAdapter : RecyclerView.Adapter
    {
        List<Video> items;
        /// <summary>
        /// This static field belongs to EpisodesAdapter alone, so all EpisodesAdapter objects share
        /// one Picasso built from the context of the first bound row.
        /// </summary>
        static Square.Picasso.Picasso picasso;

        public event EventHandler<EpisodesAdapterClickEventArgs> ItemClick;
        public event EventHandler<EpisodesAdapterClickEventArgs> ItemLongClick;
        public EpisodesAdapter(List<Video> data)
        {
            items = data;
        }
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {

            View itemView = LayoutInflater.From(parent.Context).
                        Inflate(Resource.Layout.EpisodesRow, parent, false);

            // Passing OnClick and OnLongClick lets the holder raise this adapter's events without
            // holding a reference to the adapter.
            var vh = new EpisodesAdapterViewHolder(itemView, OnClick, OnLongClick);
            return vh;
        }
        public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
        {
            var item = items[position];
            var holder = viewHolder as EpisodesAdapterViewHolder;

            holder.TitleView.Text = item.Title;
            // The thumbnail address is the Filename placed between a fixed prefix and a fixed
            // suffix, so two videos with the same Filename show the same image.
            var thumbnailUrl = "https://cdn.streamhub.example/thumbnails/" + item.Filename + "_thumb_720p_00003.png";


            // One Picasso instance with an OkHttp downloader is built on the first bind and kept.
            // There is no placeholder, so a recycled row can briefly show the previous image.
            if (picasso == null)
            {
                Square.Picasso.Picasso.Builder builder = new Square.Picasso.Picasso.Builder(holder.CoverView.Context);
                builder.Downloader(new Square.Picasso.OkHttp3Downloader(holder.CoverView.Context));
                picasso = builder.Build();
            }
            picasso.Load(thumbnailUrl).Into(holder.CoverView);
            
        }
        /// <summary>
        /// Reads the list on each call, so entries added to the passed-in list appear once a notify
        /// method is called.
        /// </summary>
        public override int ItemCount
        {
            get { return items.Count; }
        }

        void OnClick(EpisodesAdapterClickEventArgs args)
        {
            ItemClick?.Invoke(this, args);
        }
        void OnLongClick(EpisodesAdapterClickEventArgs args)
        {
            ItemLongClick?.Invoke(this, args);
        }

    }

    public class EpisodesAdapterViewHolder : RecyclerView.ViewHolder
    {
        public TextView TitleView { get; set; }
        public ImageView CoverView { get; set; }
        
        /// <summary>
        /// Finds the title and cover views once per inflated row, so each bind only changes their
        /// content.
        /// </summary>
        public EpisodesAdapterViewHolder(View itemView, System.Action<EpisodesAdapterClickEventArgs> clickListener, System.Action<EpisodesAdapterClickEventArgs> longClickListener) : base(itemView)
        {
            CoverView = itemView.FindViewById<ImageView>(Resource.Id.coverview);
            TitleView = itemView.FindViewById<TextView>(Resource.Id.titleview);

            // AdapterPosition is read at tap time, so a recycled row reports the position it shows
            // now.
            itemView.Click += (sender, e) => clickListener(new EpisodesAdapterClickEventArgs { View = itemView, Position = AdapterPosition });
            itemView.LongClick += (sender, e) => longClickListener(new EpisodesAdapterClickEventArgs { View = itemView, Position = AdapterPosition });
        }
    }
    public class EpisodesAdapterClickEventArgs : System.EventArgs
    {
        public View View { get; set; }
        public int Position { get; set; }
    }
}
