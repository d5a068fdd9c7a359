/*
 * Builds the home screen as a vertical list of mixed rows: a featured release cover first, then
 * one row per genre with a horizontal strip of its releases, and one row for recently watched
 * videos. All entries live in one object array, and each method tells them apart by runtime type.
 * GetItemViewType picks a layout, OnCreateViewHolder inflates it, and OnBindViewHolder fills it
 * and gives each strip a new inner adapter whose clicks open the detail or playback screen. Genre
 * names follow the stored language setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Newtonsoft.Json;
using Square.Picasso;
using Nordador.Models;



namespace Nordador.Adapters
{
    class MainAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Holds a Release, Genre objects and one List&lt;ViewStat&gt;, in the order that
        /// BuildItems sets up.
        /// </summary>
        object[] items;
        string locale;
        Activity activity;

        RecyclerView.RecycledViewPool viewPool;

        public event EventHandler<MainAdapterClickEventArgs> ItemClick;
        public event EventHandler<MainAdapterClickEventArgs> ItemLongClick;

        /// <summary>
        /// The featured release comes first and the recently watched list sits at index 2; the
        /// language is the "locale" preference.
        /// </summary>
        public MainAdapter(Activity activity, bool darkMode, Release featured, List<Genre> genres, List<ViewStat> stats)
            : this(BuildItems(featured, genres, stats), Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(activity).GetString("locale", "en"), activity)
        {
        }

        /// <summary>
        /// Example: a featured release with genres A, B and C gives [featured, A, stats, B, C].
        /// With no genres the count is 1, so stats goes to index 1 and the array has only two
        /// entries.
        /// </summary>
        static object[] BuildItems(Release featured, List<Genre> genres, List<ViewStat> stats)
        {
            var data = new List<object> { featured };
            data.AddRange(genres);
            // Math.Min keeps the insert index within the list, because Insert throws when the
            // index is greater than Count.
            data.Insert(Math.Min(2, data.Count), stats);
            return data.ToArray();
        }

        /// <summary>
        /// Takes the array as given, while ViewStats and GetItemViewType expect the layout that
        /// BuildItems produces.
        /// </summary>
        public MainAdapter(object[] data, string lang, Activity activity)
        {
            items = data;
            locale = lang;
            this.activity = activity;
            viewPool = new RecyclerView.RecycledViewPool();
        }

        /// <summary>
        /// Setting this swaps the array without calling any notify method, so the caller has to
        /// refresh the list itself.
        /// </summary>
        public object[] Items
        {
            get => items;
            set => items = value;
        }

        /// <summary>
        /// Reads and writes index 2 directly, so the array needs at least three entries. The getter
        /// returns null when that slot holds anything other than a List&lt;ViewStat&gt;.
        /// </summary>
        public List<ViewStat> ViewStats
        {
            get
            {
                if (items[2] is List<ViewStat>)
                {
                    return (items[2] as List<ViewStat>);
                }
                return null;
            }
            set
            {
                items[2] = value;
            }
        }
        

        /// <summary>
        /// A release uses its own Id, a genre uses its position, and anything else, such as the
        /// stats list, gets -7.
        /// </summary>
        public override long GetItemId(int position)
        {
            var item = items[position];
            if(item is Release)
            {
                return (item as Release).Id;
            }
            else if (item is Genre)
            {
                return position;
            }
            return -7;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {

            // Type 0 is the featured release row, as decided by GetItemViewType.
            if (viewType == 0)
            {

                View itemView = LayoutInflater.From(parent.Context).
                        Inflate(Resource.Layout.MainReleaseRow, parent, false);

                var vh = new MainReleaseViewHolder(itemView, OnClick, OnLongClick);
                return vh;
            }
            else if (viewType == 1)
            {

                View itemView = LayoutInflater.From(parent.Context).
                        Inflate(Resource.Layout.MainGenreRow, parent, false);

                var vh = new GenreViewHolder(itemView, OnClick, OnLongClick);
                // Attached once per holder, but the genre is looked up from the title text at tap
                // time, so a recycled row opens whichever genre it shows now.
                vh.TitleView.Click += (sender, e) =>
                {
                    // Matches on either Name or SwahiliName so it works in both display languages.
                    // If no genre matches, FirstOrDefault gives null and the extra becomes the
                    // JSON text "null".
                    var genre = JsonConvert.SerializeObject(items.Where(x => x is Genre).Select(x => x as Genre)
                        .ToList().Where(x => x.Name == (sender as TextView).Text 
                        || x.SwahiliName == (sender as TextView).Text).FirstOrDefault());

                    var intent = new Intent(activity, typeof(GenreActivity));
                    intent.PutExtra("genre", genre);
                    activity.StartActivity(intent);
                };
                return vh;
            }
            else
            {

                // Type 2 uses the genre row layout but adds no title click, since this row holds
                // the stats list.
                View itemView = LayoutInflater.From(parent.Context).
                        Inflate(Resource.Layout.MainGenreRow, parent, false);

                var vh = new GenreViewHolder(itemView, OnClick, OnLongClick);
                return vh;
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
        {
            var item = items[position];
            if (item is Release)
            {
                var release = item as Release;
                var holder = viewHolder as MainReleaseViewHolder;
                
                
                // With no covers nothing is loaded, so the image keeps whatever the row showed
                // before.
                if (release.Covers.Count > 0)
                {
                    // A square cover is preferred, and without one the first cover is used.
                    var cover = release.Covers.FirstOrDefault(x => x.Orientation == Nordador.Models.Orientation.Square);
                    if (cover == null)
                    {
                        cover = release.Covers[0];
                    }
                    Picasso.With(activity).Load("https://cdn.streamhub.example/media/covers/" + cover.Thumbnail)
                        .Placeholder(Resource.Drawable.ic_placeholder_square).Into(holder.CoverView);
                }                
            }
            else if (item is List<ViewStat>)
            {                
                var stats = (item as List<ViewStat>);
                var holder = viewHolder as GenreViewHolder;
                holder.TitleView.SetText(Resource.String.my_statistics);

                // A new inner adapter is made on every bind, so its click handler always refers to
                // this bind's stats list.
                RecentsAdapter adapter = new RecentsAdapter(stats);                
                holder.RecyclerView.SetAdapter(adapter);
                adapter.ItemClick += (object sender, RecentsAdapterClickEventArgs e) =>
                {
                    var intent = new Intent(activity, typeof(PlayActivity));
                    // The extras are the stats entry's stored release and video values, passed on
                    // unchanged.
                    intent.PutExtra("release", stats[e.Position].ReleaseBlobbed);
                    intent.PutExtra("video", stats[e.Position].VideoBlobbed);
                    activity.StartActivity(intent);
                };                
            }
            // This check stands apart from the chain above, but a Genre can't pass the earlier
            // type tests, so only one branch runs for an entry.
            if (item is Genre)
            {
                var genre = item as Genre;
                var holder = viewHolder as GenreViewHolder;
                // Only the exact value "en" shows Name, and any other setting shows SwahiliName.
                if (locale == "en")
                {
                    holder.TitleView.Text = genre.Name;
                }
                else
                {
                    holder.TitleView.Text = genre.SwahiliName;
                }
                
                ReleasesAdapter adapter = new ReleasesAdapter(activity, genre.Releases.ToArray());
                holder.RecyclerView.SetAdapter(adapter);
                
                adapter.ItemClick += (object sender, ReleasesAdapterClickEventArgs e) =>
                {       
                    // Serializes the release at the tapped position in this genre's list, which
                    // lines up with the inner adapter built from the same list.
                    var jsonString = JsonConvert.SerializeObject(genre.Releases[e.Position]);
                    var intent = new Intent(activity, typeof(ReleaseDetailsActivity));
                    intent.PutExtra("release", jsonString);
                    activity.StartActivity(intent);
                };
            }
        }

        /// <summary>
        /// Position 0 is always type 0 whatever it holds, so the featured release has to come
        /// first. A Genre gives 1, and anything else, such as the stats list, gives 2.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            if (position == 0)
            {
                return 0;
            }
            else
            {
                if (items[position] is Genre)
                {
                    return 1;
                }
                else
                {
                    return 2;
                }
            }
        }
        public override int ItemCount
        {
            get { return items.Length; }
        }

        void OnClick(MainAdapterClickEventArgs args)
        {
            ItemClick?.Invoke(this, args);
        }
        void OnLongClick(MainAdapterClickEventArgs args)
        {
            ItemLongClick?.Invoke(this, args);
        }
            
    }
    
    /// <summary>
    /// Serves both genre rows and the stats row, and its inner RecyclerView gets a new adapter on
    /// each bind.
    /// </summary>
    public class GenreViewHolder : RecyclerView.ViewHolder
    {
        public TextView TitleView { get; set; }
        public RecyclerView RecyclerView { get; set; }
        

        public GenreViewHolder(View itemView, System.Action<MainAdapterClickEventArgs> clickListener, System.Action<MainAdapterClickEventArgs> longClickListener) : base(itemView)
        {
            TitleView = itemView.FindViewById<TextView>(Resource.Id.titleview);
            RecyclerView = itemView.FindViewById<RecyclerView>(Resource.Id.recyclerview);
            

            // Each holder gets its own horizontal layout manager, set once when the holder is
            // built.
            LinearLayoutManager releasesManager = new LinearLayoutManager(itemView.Context, LinearLayoutManager.Horizontal, false);

            RecyclerView.SetLayoutManager(releasesManager);            
            
            itemView.Click += (sender, e) => clickListener(new MainAdapterClickEventArgs { View = itemView, Position = AdapterPosition });
            itemView.LongClick += (sender, e) => longClickListener(new MainAdapterClickEventArgs { View = itemView, Position = AdapterPosition });
        }
    }

    /// <summary>
    /// Holds only the cover image of the featured release row.
    /// </summary>
    public class MainReleaseViewHolder : RecyclerView.ViewHolder 
    {
        public ImageView CoverView { get; set; }
        public MainReleaseViewHolder(View itemView, System.Action<MainAdapterClickEventArgs> clickListener, 
            System.Action<MainAdapterClickEventArgs> longClickListener) : base(itemView)
        {
            CoverView = itemView.FindViewById<ImageView>(Resource.Id.coverview);
            itemView.Click += (sender, e) => clickListener(new MainAdapterClickEventArgs { View = itemView, Position = AdapterPosition });
            itemView.LongClick += (sender, e) => longClickListener(new MainAdapterClickEventArgs { View = itemView, Position = AdapterPosition });
        }
    }
    public class MainAdapterClickEventArgs : System.EventArgs
    {
        public View View { get; set; }
        public int Position { get; set; }
    }
}
