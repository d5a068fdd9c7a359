/*
 * Shows payment methods as cards, each one named by a string key. For each key, OnBindViewHolder
 * compares it with a fixed set of known keys. On a match it loads a bundled logo drawable into the
 * card and sets the card's background color. Taps go through ItemClick and ItemLongClick with the
 * row's position, so a caller maps the position back to a key in the array it passed in.
 */
using System;
using Android.Content;
using Android.Widget;
using AndroidX.CardView.Widget;
using AndroidX.RecyclerView.Widget;
using Nordador.Models;
using Android.Views;

namespace Nordador.Adapters
{
    class PaymentOptionsAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Payment keys. The bind step only recognises the exact lowercase strings it tests for.
        /// </summary>
        string[] items;
        /// <summary>
        /// Used during bind to reach Picasso and the app's color resources.
        /// </summary>
        Context context;


        public event EventHandler<PaymentOptionsAdapterClickEventArgs> ItemClick;
        public event EventHandler<PaymentOptionsAdapterClickEventArgs> ItemLongClick;
        public PaymentOptionsAdapter(Context context, string[] data)
        {
            items = data;
            this.context = context;
            
        }
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {

            View itemView = LayoutInflater.From(parent.Context).
                        Inflate(Resource.Layout.PaymentOptionRow, parent, false);

            var vh = new PaymentOptionsAdapterViewHolder(itemView, OnClick, OnLongClick);
            return vh;
        }
        /// <summary>
        /// The checks are separate if statements, not else-if, but every tested key is different,
        /// so at most one block runs for a key. An unknown key matches none, and the card keeps the
        /// logo and color from whatever that row showed before.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
        {
            var item = items[position];
            var holder = viewHolder as PaymentOptionsAdapterViewHolder;

            if(item == "vodacom-tanzania")
            {
                // Picasso loads the bundled drawable by its resource id rather than from a web
                // address.
                Square.Picasso.Picasso.With(context).Load(Resource.Drawable.vodacomtanzania).Into(holder.Logo);
                holder.CardView.SetCardBackgroundColor(context.Resources.GetColor(Resource.Color.vodacom));
            }
            if (item == "tigo-tanzania")
            {
                Square.Picasso.Picasso.With(context).Load(Resource.Drawable.mpesa).Into(holder.Logo);
                holder.CardView.SetCardBackgroundColor(context.Resources.GetColor(Resource.Color.tigo));
            }
            if (item == "halotel-tanzania")
            {
                Square.Picasso.Picasso.With(context).Load(Resource.Drawable.mpesa).Into(holder.Logo);
                holder.CardView.SetCardBackgroundColor(context.Resources.GetColor(Resource.Color.halotel));
            }
            // The four keys tested here share one logo and one card color.
            if (item == "airtel-tanzania" || item == "airtel-kenya" || item == "airtel-uganda" || item == "airtel-rwanda")
            {
                Square.Picasso.Picasso.With(context).Load(Resource.Drawable.airtel).Into(holder.Logo);
                holder.CardView.SetCardBackgroundColor(context.Resources.GetColor(Resource.Color.airtel));
            }
            if (item == "safaricom-kenya")
            {
                Square.Picasso.Picasso.With(context).Load(Resource.Drawable.safaricom).Into(holder.Logo);
                holder.CardView.SetCardBackgroundColor(context.Resources.GetColor(Resource.Color.safaricom));
            }

            // Both keys share the same logo and color.
            if (item == "mtn-uganda" || item == "mtn-rwanda")
            {
                Square.Picasso.Picasso.With(context).Load(Resource.Drawable.mtnuganda).Into(holder.Logo);
                holder.CardView.SetCardBackgroundColor(context.Resources.GetColor(Resource.Color.mtn));
            }

            if (item == "paypal")
            {
                Square.Picasso.Picasso.With(context).Load(Resource.Drawable.paypal).Into(holder.Logo);
                // The following card options set their background from the same whitetext color
                // resource.
                holder.CardView.SetCardBackgroundColor(context.Resources.GetColor(Resource.Color.whitetext));
            }
            if (item == "visa")
            {
                Square.Picasso.Picasso.With(context).Load(Resource.Drawable.visa).Into(holder.Logo);
                holder.CardView.SetCardBackgroundColor(context.Resources.GetColor(Resource.Color.whitetext));
            }
            if (item == "mastercard")
            {
                Square.Picasso.Picasso.With(context).Load(Resource.Drawable.mastercard).Into(holder.Logo);
                holder.CardView.SetCardBackgroundColor(context.Resources.GetColor(Resource.Color.whitetext));
            }
            if (item == "amex")
            {
                Square.Picasso.Picasso.With(context).Load(Resource.Drawable.amx).Into(holder.Logo);
                holder.CardView.SetCardBackgroundColor(context.Resources.GetColor(Resource.Color.amex));
            }

            // The last known key. A key matching none of these checks leaves the row as it was.
            if (item == "googleplay")
            {
                Square.Picasso.Picasso.With(context).Load(Resource.Drawable.googleplay).Into(holder.Logo);
                holder.CardView.SetCardBackgroundColor(context.Resources.GetColor(Resource.Color.gpay));
            }
        }
        /// <summary>
        /// One card per key, so a duplicate key gives a duplicate card.
        /// </summary>
        public override int ItemCount
        {
            get { return items.Length; }
        }

        void OnClick(PaymentOptionsAdapterClickEventArgs args)
        {
            ItemClick?.Invoke(this, args);
        }
        void OnLongClick(PaymentOptionsAdapterClickEventArgs args)
        {
            ItemLongClick?.Invoke(this, args);
        }

    }

    /// <summary>
    /// Finds the card and logo views once per inflated row, so each bind only changes their
    /// content.
    /// </summary>
    public class PaymentOptionsAdapterViewHolder : RecyclerView.ViewHolder
    {
        public ImageView Logo { get; set; }
        public CardView CardView { get; set; }

        public PaymentOptionsAdapterViewHolder(View itemView, System.Action<PaymentOptionsAdapterClickEventArgs> clickListener, System.Action<PaymentOptionsAdapterClickEventArgs> longClickListener) : base(itemView)
        {
            CardView = itemView.FindViewById<CardView>(Resource.Id.cardview);
            Logo = itemView.FindViewById<ImageView>(Resource.Id.logo);
            // AdapterPosition is read at tap time, so it matches the key the row currently shows.
            itemView.Click += (sender, e) => clickListener(new PaymentOptionsAdapterClickEventArgs { View = itemView, Position = AdapterPosition });
            itemView.LongClick += (sender, e) => longClickListener(new PaymentOptionsAdapterClickEventArgs { View = itemView, Position = AdapterPosition });
        }
    }
    /// <summary>
    /// Gives subscribers the tapped card's view and its position in the key array.
    /// </summary>
    public class PaymentOptionsAdapterClickEventArgs : System.EventArgs
    {
        public View View { get; set; }
        public int Position { get; set; }
    }
}
