/*
 * Lists in-app billing products in a RecyclerView, reusing the plan row layout. Each row shows the
 * store's localized price and a name chosen from string resources by product ID. Taps and long
 * taps are re-raised as ItemClick and ItemLongClick, carrying the row's adapter position.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Plugin.InAppBilling;
using System;
using System.Collections.Generic;

namespace Nordador.Adapters
{
    class ProductsAdapter : RecyclerView.Adapter
    {
        public event EventHandler<ProductsAdapterClickEventArgs> ItemClick;
        public event EventHandler<ProductsAdapterClickEventArgs> ItemLongClick;

        /// <summary>
        /// The caller's list, read by reference; positions in click events index into it.
        /// </summary>
        List<InAppBillingProduct> items;

        public ProductsAdapter(List<InAppBillingProduct> data)
        {
            items = data;
        }

        // Create new views (invoked by the layout manager)
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = LayoutInflater.From(parent.Context).
                        Inflate(Resource.Layout.payment_method_item, parent, false);

            var vh = new ProductsAdapterViewHolder(itemView, OnClick, OnLongClick);
            return vh;
        }

        // Replace the contents of a view (invoked by the layout manager)
        public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
        {
            var item = items[position];

            // Replace the contents of the view with that element
            var holder = viewHolder as ProductsAdapterViewHolder;

            // A null LocalizedPrice becomes an empty string, so a recycled row never keeps an
            // older price.
            holder.PriceView.Text = item.LocalizedPrice ?? "";

            // Only two product IDs get their own label, and any other ID shows the generic item
            // string. IDs are compared exactly, so case must match.
            if (item.ProductId == "monthly_subscription")
            {
                holder.NameView.SetText(Resource.String.subscription);
            }
            else if (item.ProductId == "6_month_subscription")
            {
                holder.NameView.SetText(Resource.String.subscription2);
            }
            else
            {
                holder.NameView.SetText(Resource.String.item);
            }
        }

        public override int ItemCount
        {
            get { return items.Count; }
        }

        void OnClick(ProductsAdapterClickEventArgs args) => ItemClick?.Invoke(this, args);
        void OnLongClick(ProductsAdapterClickEventArgs args) => ItemLongClick?.Invoke(this, args);
    }

    public class ProductsAdapterViewHolder : RecyclerView.ViewHolder
    {
        public TextView NameView { get; set; }
        public TextView PriceView { get; set; }

        public ProductsAdapterViewHolder(View itemView, Action<ProductsAdapterClickEventArgs> clickListener,
                            Action<ProductsAdapterClickEventArgs> longClickListener) : base(itemView)
        {
            NameView = itemView.FindViewById<TextView>(Resource.Id.package_name);
            PriceView = itemView.FindViewById<TextView>(Resource.Id.package_price);

            // Position is the holder's AdapterPosition at tap time. It can be
            // RecyclerView.NoPosition (-1) while the row is being removed, so a handler that
            // indexes the list with it has to allow for that.
            itemView.Click += (sender, e) => clickListener(new ProductsAdapterClickEventArgs { View = itemView, Position = base.AdapterPosition });
            itemView.LongClick += (sender, e) => longClickListener(new ProductsAdapterClickEventArgs { View = itemView, Position = base.AdapterPosition });
        }
    }

    public class ProductsAdapterClickEventArgs : EventArgs
    {
        public View View { get; set; }
        public int Position { get; set; }
    }
}
