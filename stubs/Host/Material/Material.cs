// Stand-in for Xamarin.Google.Android.Material: the bottom navigation bar (items from its app:menu) and the bottom sheet dialog fragment.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Host;
using Android.Util;
using Android.Views;

namespace Google.Android.Material.BottomNavigation
{
    public class BottomNavigationView : ViewGroup
    {
        readonly List<MenuItem> items = new List<MenuItem>();
        int selected;

        public BottomNavigationView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            var menu = ((XmlAttributeSet)attrs).Get("menu");
            var file = Device.Current.Res.FilePath("menu", menu.Substring(menu.IndexOf('/') + 1));
            foreach (var item in XDocument.Load(file).Root.Elements())
            {
                var attributes = new XmlAttributeSet(item);
                var id = attributes.Get("id");
                items.Add(new MenuItem(Device.Current.Res.Id("id", id.Substring(id.IndexOf('/') + 1)), Device.Current.Res.Text(attributes.Get("title"), context)));
            }
        }

        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

        public IEnumerable<IMenuItem> Items => items;

        /// <summary>Selecting an item, by code or by a tap, runs the listener as Android's setSelectedItemId does.</summary>
        public int SelectedItemId
        {
            get => selected;
            set
            {
                selected = value;
                // An id that no item has throws here, because Single finds no match; Material
                // ignores such an id.
                NavigationItemSelected?.Invoke(this, new NavigationItemSelectedEventArgs(items.Single(i => i.ItemId == value)));
            }
        }

        public override string Describe() => string.Join(" | ", items.Select(i => Device.Current.Res.Name(i.ItemId) + (i.ItemId == selected ? "*" : "") + " \"" + i.Title + "\""));

        class MenuItem : IMenuItem
        {
            public MenuItem(int itemId, string title) { ItemId = itemId; Title = title; }

            public int ItemId { get; }
            public string Title { get; }
        }

        public class NavigationItemSelectedEventArgs : EventArgs
        {
            public NavigationItemSelectedEventArgs(IMenuItem item) { Item = item; }

            public IMenuItem Item { get; }
        }
    }
}

namespace Google.Android.Material.BottomSheet
{
    public class BottomSheetDialogFragment : AndroidX.Fragment.App.DialogFragment { }
}
