/*
 * Settings row that shows external storage usage as a two-level progress bar. It adds text for
 * space used, space taken by the app's Downloads folder, and free space, and recomputes the
 * figures each time the row is bound.
 */
using Android.Content;
using Android.Util;
using Android.Widget;
using AndroidX.Preference;
using Nordador.Helpers;

namespace Nordador
{
    public class StorageStatsPreference : Preference
    {
        public StorageStatsPreference(Context context, IAttributeSet attrs) : this(context, attrs, 0)
        {
        }

        public StorageStatsPreference(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            // This custom layout must contain the memoryProgress bar and the three text views that
            // are looked up at bind time.
            LayoutResource = Resource.Layout.preference_storage_layout;
        }

        public override void OnBindViewHolder(PreferenceViewHolder holder)
        {
            base.OnBindViewHolder(holder);

            // The row only displays figures, so taps on it do nothing.
            holder.ItemView.Clickable = false;

            var appProgressBar = (ProgressBar)holder.FindViewById(Resource.Id.memoryProgress);
            var allocatedText = (TextView)holder.FindViewById(Resource.Id.memoryAllocatedText);
            var appAllocatedText = (TextView)holder.FindViewById(Resource.Id.appAllocatedText);
            var freeText = (TextView)holder.FindViewById(Resource.Id.freeText);

            var totalSpace = StorageUtility.GetTotalExternalMemorySize();
            var availableSpace = StorageUtility.GetAvailableExternalMemorySize();
            var spaceUsed = totalSpace - availableSpace;
            var spaceUsedByApp = StorageUtility.GetSpaceUsedByApp(Context.GetExternalFilesDir("Downloads"));
            // Both values are percentages of total external storage. For example, 64 GB total with
            // 16 GB free gives 75% used, and 0.2 GB of app files gives about 0.31%.
            var percentUsed = ((double)spaceUsed / totalSpace) * 100;
            var percentUsedByApp = ((double)spaceUsedByApp / totalSpace) * 100;

            // A nonzero share below 1% is raised to 1 so it still shows after the int cast; in the
            // example, 0.31 becomes 1.
            if (percentUsedByApp > 0 && percentUsedByApp < 1)
            {
                percentUsedByApp = 1;
            }

            appProgressBar.Progress = (int)percentUsed;
            // The secondary progress stacks the app's share on top of overall usage: 75 + 1 = 76
            // in the example.
            appProgressBar.SecondaryProgress = (int)(percentUsed + percentUsedByApp);

            var allottedText = Context.Resources.GetString(Resource.String.memory_allocated);
            var freeTex = Context.Resources.GetString(Resource.String.free);
            var usedText = Context.Resources.GetString(Resource.String.used_by_app);

            allocatedText.Text = allottedText + " " + spaceUsed.FormatFileSize();
            appAllocatedText.Text = usedText + " " + spaceUsedByApp.FormatFileSize();
            freeText.Text = freeTex + " " + availableSpace.FormatFileSize();

            // When the app uses no space, the text is replaced with a literal "0B".
            if (spaceUsedByApp == 0)
            {
                appAllocatedText.Text = usedText + " 0B";
            }
        }
    }
}
