/*
 * Shows subscription plans in a RecyclerView, one row per plan with its upper-cased name and a
 * formatted price. Each row's view holder turns taps and long taps into events carrying the row
 * view and its current adapter position. The adapter re-raises these as ItemClick and
 * ItemLongClick, so the host can map the position back into the same list.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Nordador.Models;

namespace Nordador.Adapters
{
    class PlansAdapter : RecyclerView.Adapter
    {
        public event EventHandler<PlansAdapterClickEventArgs> ItemClick;
        public event EventHandler<PlansAdapterClickEventArgs> ItemLongClick;

        /// <summary>
        /// The caller's list is held by reference, not copied. ItemCount and every bind read it
        /// live, so a change only shows after the adapter is notified.
        /// </summary>
        List<SubscriptionPlan> items;

        public PlansAdapter(List<SubscriptionPlan> data)
        {
            items = data;
        }

        // Create new views (invoked by the layout manager)
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = LayoutInflater.From(parent.Context).
                        Inflate(Resource.Layout.payment_method_item, parent, false);

            var vh = new PlansAdapterViewHolder(itemView, OnClick, OnLongClick);
            return vh;
        }

        // Replace the contents of a view (invoked by the layout manager)
        public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
        {
            var item = items[position];

            // Replace the contents of the view with that element
            var holder = viewHolder as PlansAdapterViewHolder;
            holder.NameView.Text = items[position].Name.ToUpper();
            // The custom format "#,###" groups thousands with the current culture's separator, so
            // 1500 in USD prints as "USD 1,500". An Amount of 0 prints no digits at all.
            holder.PriceView.Text = $"{item.Currency} {item.Amount.ToString("#,###")}";
        }

        public override int ItemCount
        {
            get { return items.Count; }
        }

        void OnClick(PlansAdapterClickEventArgs args) => ItemClick?.Invoke(this, args);
        void OnLongClick(PlansAdapterClickEventArgs args) => ItemLongClick?.Invoke(this, args);
    }

    public class PlansAdapterViewHolder : RecyclerView.ViewHolder
    {
        public TextView NameView { get; set; }
        public TextView PriceView { get; set; }

        public PlansAdapterViewHolder(View itemView, Action<PlansAdapterClickEventArgs> clickListener,
                            Action<PlansAdapterClickEventArgs> longClickListener) : base(itemView)
        {
            NameView = itemView.FindViewById<TextView>(Resource.Id.package_name);
            PriceView = itemView.FindViewById<TextView>(Resource.Id.package_price);

            // AdapterPosition is read when the tap happens, not when the holder is built, so a
            // recycled holder reports the row it shows now.
            itemView.Click += (sender, e) => clickListener(new PlansAdapterClickEventArgs { View = itemView, Position = base.AdapterPosition });
            itemView.LongClick += (sender, e) => longClickListener(new PlansAdapterClickEventArgs { View = itemView, Position = base.AdapterPosition });
        }
    }

    public class PlansAdapterClickEventArgs : EventArgs
    {
        public View View { get; set; }
        public int Position { get; set; }
    }
}
