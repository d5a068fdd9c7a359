// Stand-in for Mono.Android's Android.Views and Android.Widget: a plain view tree inflated from the app's
// src/Resources/layout files, with ids, visibility, text and clicks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Host;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    public enum MeasureSpecMode { Unspecified = 0, Exactly = 0x40000000, AtMost = unchecked((int)0x80000000) }

    [Flags]
    public enum WindowManagerFlags { LayoutNoLimits = 0x200 }

    public class Window : Java.Lang.Object
    {
        /// <summary>
        /// The flags are ignored here, whereas Android sets them on the window.
        /// </summary>
        public void AddFlags(WindowManagerFlags flags) { }
    }

    public interface IViewParent { }

    public interface IMenuItem
    {
        int ItemId { get; }
        string Title { get; }
    }

    public class View : Java.Lang.Object
    {
        public View(Context context) : this(context, null) { }

        public View(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }

        public View(Context context, IAttributeSet attrs, int defStyle)
        {
            Context = context;
            Attributes = attrs as XmlAttributeSet;
        }

        internal XmlAttributeSet Attributes { get; }
        public Context Context { get; }
        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        public IViewParent Parent { get; internal set; }
        /// <summary>
        /// Every view starts out clickable here, whereas Android's plain View starts out not
        /// clickable.
        /// </summary>
        public bool Clickable { get; set; } = true;
        public bool Focusable { get; set; }
        /// <summary>
        /// Width and Height are always 0 because this stub does no layout, whereas Android reports
        /// the size the view was laid out at.
        /// </summary>
        public int Width { get; }
        public int Height { get; }
        /// <summary>Name of the drawable last set as background (shown on the printed screen).</summary>
        public string BackgroundName { get; private set; }
        /// <summary>Name shown for a view without an id (preference rows, menu items).</summary>
        public string DebugName { get; set; }

        public event EventHandler Click;
        public event EventHandler LongClick;

        internal bool HasClickHandlers => Click != null;

        public bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        public void SetBackgroundResource(int resId) => BackgroundName = Device.Current.Res.Name(resId);

        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) { }

        /// <summary>A measure spec packs the mode in the top two bits and the size in the rest.</summary>
        public static class MeasureSpec
        {
            public static int GetSize(int measureSpec) => measureSpec & 0x3fffffff;

            public static MeasureSpecMode GetMode(int measureSpec) => (MeasureSpecMode)(measureSpec & unchecked((int)0xc0000000));

            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & 0x3fffffff) | (int)mode;
        }

        public virtual IEnumerable<View> Children => Enumerable.Empty<View>();

        public View FindViewById(int id) => FindViewById<View>(id);

        public T FindViewById<T>(int id) where T : View
        {
            if (Id == id && this is T self)
                return self;
            foreach (var child in Children)
            {
                var found = child.FindViewById<T>(id);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>What the printed screen shows of this view besides its id and type.</summary>
        public virtual string Describe() => BackgroundName != null ? "bg=" + BackgroundName : "";
    }

    public class ViewGroup : View, IViewParent
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context, IAttributeSet attrs = null, int defStyle = 0) : base(context, attrs, defStyle) { }

        public override IEnumerable<View> Children => children;

        public int ChildCount => children.Count;

        public View GetChildAt(int index) => children[index];

        public virtual void AddView(View child)
        {
            // A view that already has a parent is taken without complaint and is not removed from
            // the old parent, whereas Android throws IllegalStateException in that case.
            child.Parent = this;
            children.Add(child);
        }

        /// <summary>
        /// The removed child keeps its Parent here, whereas Android clears the parent of a removed
        /// view.
        /// </summary>
        public void RemoveView(View child) => children.Remove(child);

        public void RemoveAllViews() => children.Clear();
    }

    public abstract class ViewOutlineProvider : Java.Lang.Object
    {
        public abstract void GetOutline(View view, Android.Graphics.Outline outline);
    }

    /// <summary>Inflates the app's layout files (copied to the output under Resources/layout) into views.</summary>
    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context context;

        LayoutInflater(Context context) { this.context = context; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        /// <summary>
        /// The inflated view is returned even when it is attached, whereas Android returns the root
        /// in that case and also takes layout parameters from the root.
        /// </summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var path = Device.Current.Res.FilePath("layout", Device.Current.Res.Name(resource));
            var view = Create(XDocument.Load(path).Root);
            if (attachToRoot && root != null)
                root.AddView(view);
            return view;
        }

        View Create(XElement element)
        {
            var attrs = new XmlAttributeSet(element);
            var view = (View)Activator.CreateInstance(Device.Current.ViewType(element.Name.LocalName), context, attrs);
            var id = attrs.Get("id");
            if (id != null)
                view.Id = Device.Current.Res.Id("id", id.Substring(id.IndexOf('/') + 1));
            var visibility = attrs.Get("visibility");
            if (visibility != null)
                view.Visibility = visibility == "gone" ? ViewStates.Gone : visibility == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            if (view is Android.Widget.TextView text)
            {
                text.Text = Device.Current.Res.Text(attrs.Get("text"));
                text.Hint = Device.Current.Res.Text(attrs.Get("hint"));
            }
            foreach (var child in element.Elements())
                ((ViewGroup)view).AddView(Create(child));
            return view;
        }
    }
}

namespace Android.Util
{
    public interface IAttributeSet { }

    /// <summary>The attributes of one layout element.</summary>
    public class XmlAttributeSet : IAttributeSet
    {
        public XmlAttributeSet(XElement element) { Element = element; }

        public XElement Element { get; }

        public string Get(string localName) => Element.Attributes().FirstOrDefault(a => a.Name.LocalName == localName)?.Value;
    }
}

namespace Android.Widget
{
    using Android.Views;

    public enum ToastLength { Short = 0 }

    public class Toast : Java.Lang.Object
    {
        readonly string text;

        Toast(string text) { this.text = text; }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public static Toast MakeText(Context context, int resId, ToastLength duration) => new Toast(context.Resources.GetString(resId));

        public void Show() => Device.Current.ShowToast(text);
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public FrameLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class TextView : View
    {
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public string Text { get; set; }
        public string Hint { get; set; }

        public void SetText(int resId) => Text = Context.Resources.GetString(resId);

        public override string Describe() => (Text != null ? "\"" + Text + "\" " : Hint != null ? "hint \"" + Hint + "\" " : "") + base.Describe();
    }

    public class Button : TextView
    {
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class EditText : TextView
    {
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>What an image loader last put into this view.</summary>
        public string ImageSource { get; set; }

        public override string Describe() => (ImageSource != null ? "<" + ImageSource + "> " : "") + base.Describe();
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public int Progress { get; set; }
        public int SecondaryProgress { get; set; }
        public int Max { get; set; } = 100;
        public bool Indeterminate { get; set; }

        public override string Describe() => Indeterminate ? "" : $"{Progress}/{Max}" + (SecondaryProgress > 0 ? $" ({SecondaryProgress})" : "");
    }

    public interface IListAdapter
    {
        int Count { get; }
        string ItemText(int position);
    }

    public class ArrayAdapter<T> : Java.Lang.Object, IListAdapter
    {
        readonly List<T> items = new List<T>();

        /// <summary>
        /// The context and the item layout id are ignored, because items are only shown as text
        /// through ItemText.
        /// </summary>
        public ArrayAdapter(Context context, int textViewResourceId) { }

        public int Count => items.Count;

        public void Add(T item) => items.Add(item);

        public T GetItem(int position) => items[position];

        public string ItemText(int position) => items[position]?.ToString();
    }
}
