// Stand-in for AndroidX Preference: builds preferences from the app's xml resource, shows them as rows, persists
// list choices in the default shared preferences and binds custom preferences through their layout.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Host;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace AndroidX.Preference
{
    public static class PreferenceManager
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context)
            => Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(context);
    }

    public class PreferenceViewHolder : AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder
    {
        public PreferenceViewHolder(View itemView) : base(itemView) { }

        public View FindViewById(int id) => ItemView.FindViewById(id);
    }

    public class Preference : Java.Lang.Object
    {
        public Preference(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }

        /// <summary>
        /// defStyle is ignored in this stub, whereas AndroidX uses it as the default style
        /// attribute.
        /// </summary>
        public Preference(Context context, IAttributeSet attrs, int defStyle)
        {
            Context = context;
            var set = (XmlAttributeSet)attrs;
            Key = set.Get("key");
            Title = Device.Current.Res.Text(set.Get("title"));
            Summary = Device.Current.Res.Text(set.Get("summary"));
        }

        public Context Context { get; }
        public string Key { get; }
        /// <summary>
        /// Setting Title here does not refresh a row that is already shown, unlike AndroidX, where
        /// setTitle updates the displayed preference.
        /// </summary>
        public string Title { get; set; }
        /// <summary>As on Android, a new summary shows on the preference's row at once.</summary>
        public string Summary
        {
            get => summary;
            set { summary = value; if (row != null) row.Text = RowText; }
        }
        public int LayoutResource { get; set; }

        public event EventHandler PreferenceClick;

        string summary;
        TextView row;
        string RowText => Title + (Summary != null ? " — " + Summary : "");

        public virtual void OnBindViewHolder(PreferenceViewHolder holder) { }

        internal virtual void Click() => PreferenceClick?.Invoke(this, EventArgs.Empty);

        internal View CreateView()
        {
            if (LayoutResource != 0)
            {
                var view = LayoutInflater.From(Context).Inflate(LayoutResource, null, false);
                view.DebugName = Key;
                OnBindViewHolder(new PreferenceViewHolder(view));
                return view;
            }
            row = new TextView(Context, null) { DebugName = Key, Text = RowText };
            row.Click += (sender, e) => Click();
            return row;
        }
    }

    /// <summary>Shows its entries in a dialog; the choice is saved under its key in the default preferences.</summary>
    public class ListPreference : Preference
    {
        readonly string[] entries, values;

        public ListPreference(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            var set = (XmlAttributeSet)attrs;
            entries = Device.Current.Res.Array(set.Get("entries"), context);
            values = Device.Current.Res.Array(set.Get("entryValues"), context);
            var value = PreferenceManager.GetDefaultSharedPreferences(context).GetString(Key, set.Get("defaultValue"));
            Summary = Array.IndexOf(values, value) >= 0 ? entries[Array.IndexOf(values, value)] : null;
        }

        internal override void Click()
        {
            base.Click();
            new AndroidX.AppCompat.App.AlertDialog.Builder(Context).SetTitle(Title).SetItems(entries, (sender, e) =>
            {
                PreferenceManager.GetDefaultSharedPreferences(Context).Edit().PutString(Key, values[e.Which]).Commit();
                Summary = entries[e.Which];
            }).Show();
        }
    }

    public abstract class PreferenceFragmentCompat : AndroidX.Fragment.App.Fragment
    {
        readonly List<Preference> preferences = new List<Preference>();

        public abstract void OnCreatePreferences(Bundle savedInstanceState, string rootKey);

        public override void OnCreate(Bundle savedInstanceState) => OnCreatePreferences(savedInstanceState, null);

        public void AddPreferencesFromResource(int preferencesResId)
        {
            var root = XDocument.Load(Device.Current.Res.FilePath("xml", Device.Current.Res.Name(preferencesResId))).Root;
            foreach (var element in root.Elements())
            {
                var type = Device.Current.FindType(element.Name.LocalName, "AndroidX.Preference.");
                preferences.Add((Preference)Activator.CreateInstance(type, Activity, new XmlAttributeSet(element)));
            }
        }

        public Preference FindPreference(string key) => preferences.FirstOrDefault(p => p.Key == key);

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var list = new LinearLayout(Activity, null);
            foreach (var preference in preferences)
                list.AddView(preference.CreateView());
            return list;
        }
    }
}
