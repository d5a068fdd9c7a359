// Stand-in for AndroidX AppCompat and Fragment: AppCompatActivity, the support fragment manager and its
// transactions (run on the device's looper, driving each fragment's lifecycle), and dialog fragments.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Host;
using Android.OS;
using Android.Views;

namespace AndroidX.Fragment.App
{
    public class FragmentActivity : Activity
    {
        public FragmentManager SupportFragmentManager { get; }

        public FragmentActivity() { SupportFragmentManager = new FragmentManager(this); }

        internal override void PerformResume()
        {
            base.PerformResume();
            foreach (var fragment in SupportFragmentManager.Added.ToList())
                fragment.OnResume();
        }

        internal override void PerformPause()
        {
            foreach (var fragment in SupportFragmentManager.Added.ToList())
                fragment.OnPause();
            base.PerformPause();
        }

        /// <summary>As on Android, the fragments go with the activity: each is destroyed and detached (Activity null).</summary>
        internal override void PerformDestroy()
        {
            foreach (var fragment in SupportFragmentManager.Added.ToList())
                SupportFragmentManager.Remove(fragment);
            base.PerformDestroy();
        }
    }

    public class Fragment : Java.Lang.Object
    {
        public FragmentActivity Activity { get; internal set; }
        public View View { get; internal set; }
        public string Tag { get; internal set; }
        public bool IsAdded => Activity != null;
        public bool IsHidden { get; internal set; }

        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
        public virtual void OnActivityCreated(Bundle savedInstanceState) { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroy() { }

        public void StartActivity(Intent intent) => Activity.StartActivity(intent);
    }

    public class DialogFragment : Fragment
    {
        internal FragmentDialog dialog;

        public void Show(FragmentManager manager, string tag)
        {
            var transaction = manager.BeginTransaction();
            transaction.Add(0, this, tag);
            transaction.Commit();
        }

        /// <summary>
        /// This only closes the dialog and leaves the fragment in Added, unlike AndroidX, where
        /// dismiss also removes the fragment from its manager.
        /// </summary>
        public void Dismiss() => dialog?.Dismiss();
    }

    /// <summary>The dialog that shows a dialog fragment's view.</summary>
    public class FragmentDialog : Dialog
    {
        public FragmentDialog(DialogFragment fragment) { Fragment = fragment; }

        public DialogFragment Fragment { get; }
    }

    public class FragmentManager : Java.Lang.Object
    {
        readonly FragmentActivity activity;

        internal FragmentManager(FragmentActivity activity) { this.activity = activity; }

        internal List<Fragment> Added { get; } = new List<Fragment>();

        public Fragment PrimaryNavigationFragment { get; internal set; }

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        public Fragment FindFragmentByTag(string tag) => Added.FirstOrDefault(f => f.Tag == tag);

        internal void Add(int containerId, Fragment fragment, string tag)
        {
            fragment.Activity = activity;
            fragment.Tag = tag;
            Added.Add(fragment);
            fragment.OnCreate(null);
            // A dialog fragment's view has no container: it shows in its own dialog.
            var dialogFragment = fragment as DialogFragment;
            var container = dialogFragment == null ? activity.FindViewById<ViewGroup>(containerId) : null;
            var view = fragment.OnCreateView(LayoutInflater.From(activity), container, null);
            fragment.View = view;
            if (view != null)
            {
                container?.AddView(view);
                fragment.OnViewCreated(view, null);
            }
            fragment.OnActivityCreated(null);
            if (dialogFragment != null)
            {
                dialogFragment.dialog = new FragmentDialog(dialogFragment);
                dialogFragment.dialog.Show();
            }
            if (activity.resumed)
                fragment.OnResume();
        }

        internal void Remove(Fragment fragment)
        {
            if (!Added.Remove(fragment))
                return;
            if (activity.resumed)
                fragment.OnPause();
            fragment.OnStop();
            fragment.OnDestroy();
            if (fragment.View?.Parent is ViewGroup parent)
                parent.RemoveView(fragment.View);
            fragment.Activity = null;
            if (PrimaryNavigationFragment == fragment)
                PrimaryNavigationFragment = null;
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager manager;
        readonly List<Action> operations = new List<Action>();

        internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }

        public FragmentTransaction Add(int containerViewId, Fragment fragment) => Add(containerViewId, fragment, null);

        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag)
        {
            operations.Add(() => manager.Add(containerViewId, fragment, tag));
            return this;
        }

        public FragmentTransaction Remove(Fragment fragment)
        {
            operations.Add(() => manager.Remove(fragment));
            return this;
        }

        public FragmentTransaction Show(Fragment fragment)
        {
            operations.Add(() => SetHidden(fragment, false));
            return this;
        }

        public FragmentTransaction Hide(Fragment fragment)
        {
            operations.Add(() => SetHidden(fragment, true));
            return this;
        }

        public FragmentTransaction SetPrimaryNavigationFragment(Fragment fragment)
        {
            operations.Add(() => manager.PrimaryNavigationFragment = fragment);
            return this;
        }

        /// <summary>
        /// The flag is ignored in this stub, whereas AndroidX records it and lets the manager
        /// reorder and merge the transaction's operations.
        /// </summary>
        public FragmentTransaction SetReorderingAllowed(bool reorderingAllowed) => this;

        /// <summary>As on Android, the operations run later on the main looper.</summary>
        public int Commit()
        {
            Device.Current.Loop.Post(() =>
            {
                foreach (var operation in operations)
                    operation();
            });
            // Always 0 here, whereas AndroidX returns a negative number when the transaction was
            // not added to the back stack.
            return 0;
        }

        static void SetHidden(Fragment fragment, bool hidden)
        {
            fragment.IsHidden = hidden;
            if (fragment.View != null)
                fragment.View.Visibility = hidden ? ViewStates.Gone : ViewStates.Visible;
        }
    }
}

namespace AndroidX.AppCompat.App
{
    using Android.Content;

    public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
    {
        /// <summary>
        /// Empty in this stub, whereas AppCompat makes the toolbar the activity's action bar.
        /// </summary>
        public void SetSupportActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar) { }
    }

    /// <summary>A dialog with title, message, buttons and list items that a driver can press.</summary>
    public class AlertDialog : Dialog
    {
        public string Title { get; internal set; }
        public string Message { get; internal set; }
        public Android.Widget.IListAdapter Items { get; internal set; }
        internal EventHandler<DialogClickEventArgs> itemHandler;
        internal readonly SortedDictionary<string, (string text, EventHandler<DialogClickEventArgs> handler)> buttons
            = new SortedDictionary<string, (string, EventHandler<DialogClickEventArgs>)>();

        public IEnumerable<string> Buttons => buttons.Select(b => b.Key + " \"" + b.Value.text + "\"");

        /// <summary>Driver: presses "positive", "negative" or "neutral"; the dialog closes.</summary>
        public void Press(string which)
        {
            var button = buttons[which];
            Dismiss();
            button.handler?.Invoke(this, new DialogClickEventArgs(which == "positive" ? -1 : which == "negative" ? -2 : -3));
        }

        /// <summary>Driver: chooses a list item; the dialog closes.</summary>
        public void Choose(int position)
        {
            Dismiss();
            itemHandler?.Invoke(this, new DialogClickEventArgs(position));
        }

        public class Builder : Java.Lang.Object
        {
            readonly Context context;
            readonly AlertDialog dialog = new AlertDialog();

            public Builder(Context context) { this.context = context; }
            /// <summary>
            /// The theme id is ignored here, whereas AndroidX styles the dialog with it.
            /// </summary>
            public Builder(Context context, int themeResId) { this.context = context; }

            public Builder SetTitle(string title) { dialog.Title = title; return this; }
            public Builder SetTitle(int resId) => SetTitle(context.Resources.GetString(resId));
            public Builder SetMessage(string message) { dialog.Message = message; return this; }
            public Builder SetMessage(int resId) => SetMessage(context.Resources.GetString(resId));

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Button("positive", text, handler);
            public Builder SetPositiveButton(int resId, EventHandler<DialogClickEventArgs> handler) => Button("positive", context.Resources.GetString(resId), handler);
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Button("negative", text, handler);
            public Builder SetNegativeButton(int resId, EventHandler<DialogClickEventArgs> handler) => Button("negative", context.Resources.GetString(resId), handler);

            public Builder SetAdapter(Android.Widget.IListAdapter adapter, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.Items = adapter;
                dialog.itemHandler = handler;
                return this;
            }

            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler)
            {
                var adapter = new Android.Widget.ArrayAdapter<string>(context, 0);
                foreach (var item in items)
                    adapter.Add(item);
                return SetAdapter(adapter, handler);
            }

            Builder Button(string which, string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.buttons[which] = (text, handler);
                return this;
            }

            /// <summary>
            /// Every call returns the same dialog instance, whereas AndroidX builds a new dialog on
            /// each call to create.
            /// </summary>
            public AlertDialog Create() => dialog;

            public AlertDialog Show()
            {
                dialog.Show();
                return dialog;
            }
        }
    }
}
