/*
 * Lists downloads in a RecyclerView, showing each one's title, a remote thumbnail and either a
 * play icon (finished) or a percent bar with byte counts (in progress). OnCreateViewHolder
 * inflates a row and routes its click and long click through the adapter's ItemClick and
 * ItemLongClick events, which report the row's position at the moment of the tap. Each bind also
 * attaches a delete handler. It asks for confirmation, removes the local file and the stored
 * record, then drops the entry from the items list and refreshes the whole list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using Java.IO;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Square.Picasso;
using Nordador.Models;
using File = Java.IO.File;
using Nordador.Data;

namespace Nordador.Adapters
{
    /// <summary>
    /// Works on the list object passed in, so removing an entry after a delete also changes the
    /// caller's list.
    /// </summary>
    class DownloadsAdapter : RecyclerView.Adapter
    {
        public List<Download> items;
        Context context;
        /// <summary>
        /// Static, so one Picasso instance is shared by every DownloadsAdapter, built from the
        /// context of the first row that gets bound.
        /// </summary>
        static Picasso picasso;


        public event EventHandler<DownloadsAdapterClickEventArgs> ItemClick;
        public event EventHandler<DownloadsAdapterClickEventArgs> ItemLongClick;
        /// <summary>
        /// The context is used later to build the confirmation dialog and to find the app's
        /// external "Downloads" files folder.
        /// </summary>
        public DownloadsAdapter(List<Download> data, Context context)
        {
            items = data;
            this.context = context;
        }
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = LayoutInflater.From(parent.Context).
                        Inflate(Resource.Layout.DownloadsRow, parent, false);

            // The holder gets OnClick and OnLongClick as callbacks, so taps reach subscribers of
            // ItemClick and ItemLongClick with this adapter as sender.
            var vh = new DownloadsAdapterViewHolder(itemView, OnClick, OnLongClick);
            return vh;
        }
        /// <summary>
        /// Runs again every time a recycled row is bound to a position, so a handler attached here
        /// must replace the one of the earlier bind.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
        {
            var item = items[position];
            var holder = viewHolder as DownloadsAdapterViewHolder;

            holder.TitleView.Text = item.Title;
            // Finished rows hide this text, and in-progress rows overwrite it below with
            // "downloaded / total", so this value stays only if that step throws.
            holder.SizeView.Text = item.TotalBytes.FormatFileSize();
            var thumbnailUrl = "https://cdn.streamhub.example/media/thumbnails/" + item.Filename 
                + "/thumb_04.jpg";
            


            // One Picasso instance with its own OkHttp downloader is built on the first bind and
            // kept for later ones. The placeholder shows until the image arrives.
            if (picasso == null)
            {
                Picasso.Builder builder = new Picasso.Builder(holder.CoverView.Context);
                builder.Downloader(new Square.Picasso.OkHttp3Downloader(holder.CoverView.Context));
                picasso = builder.Build();
            }
            picasso.Load(thumbnailUrl).Placeholder(Resource.Drawable.oldhorror).Into(holder.CoverView);
            
            if (item.Completed)
            {
                holder.ProgressBar.Visibility = ViewStates.Gone;
                holder.PlayIcon.Visibility = ViewStates.Visible;
                holder.SizeView.Visibility = ViewStates.Gone;
            }
            else
            {
                holder.PlayIcon.Visibility = ViewStates.Gone;
                holder.ProgressBar.Visibility = ViewStates.Visible;
                holder.ProgressBar.Indeterminate = false;
                holder.ProgressBar.Max = 100;
                holder.SizeView.Visibility = ViewStates.Visible;

                try
                {
                    // Example: 512 of 2048 bytes gives 0.25 * 100 = 25, shown as 25 out of Max
                    // 100. The cast to double keeps the division from truncating to 0.
                    double progress = ((double)(item.BytesDownloaded) / item.TotalBytes) * 100;
                    // Rounds to a whole percent, so 33.33 becomes 33.
                    progress = System.Math.Round(progress, 0);


                    // If TotalBytes is 0, the division gives Infinity or NaN, and Convert.ToInt32
                    // throws OverflowException, which lands in the catch below.
                    holder.ProgressBar.Progress = System.Convert.ToInt32(progress);

                    holder.SizeView.Text = item.BytesDownloaded.FormatFileSize() + " / " 
                        + item.TotalBytes.FormatFileSize();
                }
                catch (System.Exception)
                {
                    // The bar falls back to empty, and SizeView keeps the total-size text set
                    // before the branch.
                    holder.ProgressBar.Progress = 0;
                }
               
            }

            // The previous handler is detached before attaching a new one, so a recycled row's
            // button deletes only the item it shows now.
            if (holder.DeleteClickHandler != null)
                holder.DeleteButton.Click -= holder.DeleteClickHandler;
            // The lambda captures this bind's item and holder, which is why the handler from the
            // earlier bind has to be detached first.
            holder.DeleteClickHandler = async (object sender, System.EventArgs e) =>
            {
                AlertDialog.Builder builder = new AlertDialog.Builder(context, Resource.Style.MyAlertDialogStyle);
                builder.SetTitle(Resource.String.are_you_sure);
                builder.SetMessage(holder.CoverView.Context.Resources.GetString(Resource.String.remove_download) 
                    + " " + item.Title + "?");
                
                // This button does nothing itself, and Android dismisses the dialog when any of
                // its buttons is pressed.
                builder.SetNegativeButton(Resource.String.no, delegate
                {
                    return;
                });
                builder.SetPositiveButton(Resource.String.yes, async delegate (object d, DialogClickEventArgs which)
                {
                    Analytics.TrackEvent("Deleted Download");

                    try
                    {
                        // The file is looked up by the download's Filename inside the app's
                        // external "Downloads" files directory.
                        var file = new File(context.GetExternalFilesDir("Downloads").AbsolutePath
                        , item.Filename);
                        try
                        {
                            // A failure to delete the local file is ignored, so the stored record
                            // is still removed.
                            file.Delete();
                        }
                        catch (System.Exception)
                        {
                            
                        }
                        
                        // If removing the record throws, the outer catch skips the next two steps,
                        // so the entry stays in the list and on screen.
                        await Data.Repository.DeleteDownload(item.Id);
                    
                        // Removes by reference, so this only works while the captured item is the
                        // same object still held in items.
                        items.Remove(item);
                        // Rebinds every row, since every position after the removed one shifts
                        // down by one.
                        NotifyDataSetChanged();
                    }
                    catch
                    {
                        
                    }
                });

                builder.Create().Show();
            };
            holder.DeleteButton.Click += holder.DeleteClickHandler;
        }
        

        public override long GetItemId(int position)
        {
            // Uses the download's Id, so an id follows its data rather than its position.
            return items[position].Id;
        }
        public override int ItemCount
        {
            get { return items.Count; }
        }

        void OnClick(DownloadsAdapterClickEventArgs args)
        {
            ItemClick?.Invoke(this, args);
        }
        void OnLongClick(DownloadsAdapterClickEventArgs args)
        {
            ItemLongClick?.Invoke(this, args);
        }

    }

    /// <summary>
    /// Holds the row's views, found once when the row is inflated, plus the current bind's delete
    /// handler so the next bind can detach it.
    /// </summary>
    public class DownloadsAdapterViewHolder : RecyclerView.ViewHolder
    {
        public TextView TitleView { get; set; }
        public TextView SizeView { get; set; }
        public ImageView CoverView { get; set; }
        public ProgressBar ProgressBar { get; set; }
        public ImageView DeleteButton { get; set; }
        public ImageView PlayIcon { get; set; }
        /// <summary>
        /// Null until the first bind, and after that the handler currently attached to
        /// DeleteButton.
        /// </summary>
        public EventHandler DeleteClickHandler { get; set; }
        
        public DownloadsAdapterViewHolder(View itemView, Action<DownloadsAdapterClickEventArgs> clickListener, Action<DownloadsAdapterClickEventArgs> longClickListener) : base(itemView)
        {
            CoverView = itemView.FindViewById<ImageView>(Resource.Id.coverview);
            PlayIcon = itemView.FindViewById<ImageView>(Resource.Id.playicon);
            TitleView = itemView.FindViewById<TextView>(Resource.Id.titleview);
            SizeView = itemView.FindViewById<TextView>(Resource.Id.sizeview);
            ProgressBar = itemView.FindViewById<ProgressBar>(Resource.Id.progressbar);
            DeleteButton = itemView.FindViewById<ImageView>(Resource.Id.deletebutton);
            
            // AdapterPosition is read when the tap happens, not when the holder is built, so a
            // recycled row reports the position it shows now.
            itemView.Click += (sender, e) => clickListener(new DownloadsAdapterClickEventArgs { View = itemView, Position = AdapterPosition });
            itemView.LongClick += (sender, e) => longClickListener(new DownloadsAdapterClickEventArgs { View = itemView, Position = AdapterPosition });
        }
    }
    /// <summary>
    /// Carries the tapped row's view and its adapter position to ItemClick and ItemLongClick
    /// subscribers.
    /// </summary>
    public class DownloadsAdapterClickEventArgs : System.EventArgs
    {
        public View View { get; set; }
        public int Position { get; set; }
    }
}
