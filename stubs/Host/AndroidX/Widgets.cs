// Stand-in for AndroidX RecyclerView, AppCompat widgets (Toolbar, SearchView), CardView and Core's NotificationCompat.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace AndroidX.RecyclerView.Widget
{
    /// <summary>
    /// On SetAdapter, SetLayoutManager and NotifyDataSetChanged it creates and binds a holder for every position, so
    /// every row is on the screen; as on Android, no row is laid out without a layout manager.
    /// </summary>
    public class RecyclerView : ViewGroup
    {
        Adapter adapter;
        LayoutManager layout;

        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public void SetLayoutManager(LayoutManager layout)
        {
            this.layout = layout;
            Bind();
        }

        public Adapter GetAdapter() => adapter;

        public void SetAdapter(Adapter adapter)
        {
            this.adapter?.attached.Remove(this);
            this.adapter = adapter;
            adapter?.attached.Add(this);
            Bind();
        }

        internal void Bind()
        {
            RemoveAllViews();
            if (adapter == null || layout == null)
                return;
            for (int position = 0; position < adapter.ItemCount; position++)
            {
                var holder = adapter.OnCreateViewHolder(this, adapter.GetItemViewType(position));
                holder.AdapterPosition = position;
                AddView(holder.ItemView);
                adapter.OnBindViewHolder(holder, position);
            }
        }

        public override string Describe() => $"({ChildCount} rows)";

        public abstract class Adapter : Java.Lang.Object
        {
            internal readonly List<RecyclerView> attached = new List<RecyclerView>();

            public abstract int ItemCount { get; }
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public virtual int GetItemViewType(int position) => 0;
            public virtual long GetItemId(int position) => -1;

            public void NotifyDataSetChanged()
            {
                foreach (var view in attached.ToList())
                    view.Bind();
            }
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView) { ItemView = itemView; }

            public View ItemView { get; }
            public int AdapterPosition { get; internal set; } = -1;
        }

        public abstract class LayoutManager : Java.Lang.Object { }

        public class RecycledViewPool : Java.Lang.Object { }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = 0;

        public LinearLayoutManager(Context context) { }

        /// <summary>
        /// Orientation and reverseLayout are ignored, so rows always stack the same way, unlike
        /// AndroidX, which lays them out by these values.
        /// </summary>
        public LinearLayoutManager(Context context, int orientation, bool reverseLayout) { }
    }

    public class GridLayoutManager : LinearLayoutManager
    {
        /// <summary>
        /// spanCount is ignored in this stub, whereas AndroidX places that many items across each
        /// row.
        /// </summary>
        public GridLayoutManager(Context context, int spanCount) : base(context) { }
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    /// <summary>A driver types into it, which raises QueryTextChange with the new text.</summary>
    public class SearchView : ViewGroup
    {
        public SearchView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public bool Iconified { get; set; } = true;
        public string Query { get; private set; } = "";

        public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;

        public void SetQuery(string query)
        {
            Query = query;
            QueryTextChange?.Invoke(this, new QueryTextChangeEventArgs(query));
        }

        public override string Describe() => "\"" + Query + "\"";

        public class QueryTextChangeEventArgs : EventArgs
        {
            public QueryTextChangeEventArgs(string newText) { NewText = newText; }

            public string NewText { get; }
        }
    }
}

namespace AndroidX.CardView.Widget
{
    public class CardView : FrameLayout
    {
        public CardView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public Android.Graphics.Color CardBackgroundColor { get; private set; }

        public void SetCardBackgroundColor(Android.Graphics.Color color) => CardBackgroundColor = color;
    }
}

namespace AndroidX.Core.App
{
    public static class NotificationCompat
    {
        public class Style : Java.Lang.Object { }

        public class BigPictureStyle : Style
        {
            /// <summary>
            /// The bitmap is not kept in this stub, whereas NotificationCompat shows it in the
            /// expanded notification.
            /// </summary>
            public BigPictureStyle BigPicture(Android.Graphics.Bitmap bitmap) => this;
            public BigPictureStyle BigLargeIcon(Android.Graphics.Bitmap bitmap) => this;
        }

        public class Builder : Java.Lang.Object
        {
            readonly Notification notification = new Notification();

            public Builder(Context context, string channelId) { notification.ChannelId = channelId; }

            /// <summary>
            /// This setter and the ticker, auto-cancel, defaults, large icon and style setters
            /// below store nothing in this stub, unlike NotificationCompat, which applies them to
            /// the built notification.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            public Builder SetTicker(string ticker) => this;
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetContentIntent(PendingIntent intent) { notification.ContentIntent = intent; return this; }
            public Builder SetDefaults(int defaults) => this;
            public Builder SetLargeIcon(Android.Graphics.Bitmap icon) => this;
            public Builder SetStyle(Style style) => this;
            public Notification Build() => notification;
        }
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat { }
}
