/*
 * Feeds a RecyclerView with plain language names and reports taps and long presses on rows. Each
 * view holder hooks its row's click events once, when created, and reads its adapter position at
 * click time; the adapter turns those callbacks into its ItemClick and ItemLongClick events.
 * SelectedPosition decides the row backgrounds.
 */
using System;
using AndroidX.RecyclerView.Widget;
using Android.Views;
using Android.Widget;
using Android.Runtime;

namespace Nordador
{
    class LanguagesAdapter : RecyclerView.Adapter
    {
        public event EventHandler<LanguagesAdapterClickEventArgs> ItemClick;
        public event EventHandler<LanguagesAdapterClickEventArgs> ItemLongClick;
        /// <summary>
        /// -1 means no selection; while it stays negative OnBindViewHolder sets no background, so a
        /// row keeps whatever its layout or an earlier bind gave it.
        /// </summary>
        public int SelectedPosition = -1;
        private string[] items;

        public LanguagesAdapter(string[] data)
        {
            items = data;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.languageslist_row, parent, false);
            var vh = new LanguagesAdapterViewHolder(itemView, OnClick, OnLongClick);
            return vh;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
        {
            var item = items[position];
            var holder = viewHolder as LanguagesAdapterViewHolder;
            holder.LanguageName.Text = items[position];

            if (SelectedPosition >= 0)
            {
                // Only rows 0 and 1 have selected drawables. With SelectedPosition 1, row 0 gets
                // the top background and row 1 the bottom selected one; with SelectedPosition 2,
                // row 2 gets the plain background like any row past 0.
                if (position == SelectedPosition && position == 0)
                {
                    holder.ItemView.SetBackgroundResource(Resource.Drawable.dynamic_item_top_selected_background);
                }
                else if (position == SelectedPosition && position == 1)
                {
                    holder.ItemView.SetBackgroundResource(Resource.Drawable.dynamic_item_bottom_selected_background);
                }
                else
                {
                    if (position == 0)
                    {
                        holder.ItemView.SetBackgroundResource(Resource.Drawable.dynamic_item_top_background);
                    }
                    else
                    {
                        holder.ItemView.SetBackgroundResource(Resource.Drawable.dynamic_item_background);
                    }
                }
            }
        }

        public override int ItemCount => items.Length;

        /// <summary>
        /// The null-conditional invoke makes a click with no subscriber do nothing.
        /// </summary>
        void OnClick(LanguagesAdapterClickEventArgs args) => ItemClick?.Invoke(this, args);
        void OnLongClick(LanguagesAdapterClickEventArgs args) => ItemLongClick?.Invoke(this, args);
    }

    public class LanguagesAdapterViewHolder : RecyclerView.ViewHolder
    {
        public TextView LanguageName { get; set; }

        public LanguagesAdapterViewHolder(View itemView, Action<LanguagesAdapterClickEventArgs> clickListener,
                            Action<LanguagesAdapterClickEventArgs> longClickListener) : base(itemView)
        {
            LanguageName = itemView.FindViewById<TextView>(Resource.Id.tv_language_name);
            // AdapterPosition is read when the click happens, not when the holder is built, so a
            // recycled holder reports the row it currently shows.
            itemView.Click += (sender, e) => clickListener(new LanguagesAdapterClickEventArgs { View = itemView, Position = AdapterPosition });
            itemView.LongClick += (sender, e) => longClickListener(new LanguagesAdapterClickEventArgs { View = itemView, Position = AdapterPosition });
        }
    }

    public class LanguagesAdapterClickEventArgs : EventArgs
    {
        public View View { get; set; }
        public int Position { get; set; }
    }
}
