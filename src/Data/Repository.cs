/*
 * Stores downloads and viewing statistics in a SQLite file named "database" in the user's personal
 * folder, through one static async connection shared by every method. InitializeDatabase opens the
 * connection and creates both tables. Every other method first calls CheckDatabase, which opens
 * the connection if it is still null but creates no tables, so InitializeDatabase must run before
 * the first query against a new file. Download lists come back newest first by Initiated. The
 * view-stat reads that need the related Video and Release objects load them with the extension
 * library's WithChildren calls and then filter in memory.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using SQLite;
using SQLiteNetExtensionsAsync.Extensions;
using Nordador.Models;
using System.Linq;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Nordador.Data
{
    public static class Repository
    {
        /// <summary>
        /// Null until InitializeDatabase or CheckDatabase assigns it; every query goes through this
        /// one connection.
        /// </summary>
        private static SQLiteAsyncConnection database;

        public static async Task InitializeDatabase()
        {
            // The false argument to sqlite-net's constructor turns off storing DateTime values as
            // ticks.
            database = new SQLiteAsyncConnection(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "database"), false);
            await database.CreateTableAsync<Download>();
            await database.CreateTableAsync<ViewStat>();
        }

        public static async Task<List<Download>> GetDownloads()
        {
            CheckDatabase();

            return await database.Table<Download>().OrderByDescending(x => x.Initiated).ToListAsync();
        }

        public static async Task<List<Download>> GetCompletedDownloads()
        {
            CheckDatabase();

            return await database.Table<Download>().Where(x => x.Completed == true).OrderByDescending(x => x.Initiated).ToListAsync();
        }

        public static async Task<List<Download>> GetIncompleteDownloads()
        {
            CheckDatabase();

            return await database.Table<Download>().Where(x => x.Completed == false).OrderByDescending(x => x.Initiated).ToListAsync();
        }

        public static async Task<Download> GetDownload(long id)
        {
            CheckDatabase();

            return await database.Table<Download>().Where(x => x.Id == id).FirstOrDefaultAsync();
        }

        public static async Task<Download> GetDownloadForVideo(long videoId)
        {
            CheckDatabase();

            // Only a completed download counts, so this returns null while a video's download is
            // still running or has never started.
            return await database.Table<Download>().Where(x => x.Completed == true && x.VideoId == videoId).FirstOrDefaultAsync();
        }

        public static async Task ChangeDownloadStatus(long downloadId, bool status)
        {
            CheckDatabase();

            // The download must exist: an unknown id leaves item null, and the assignment below
            // throws.
            var item = await database.Table<Download>().Where(x => x.Id == downloadId).FirstOrDefaultAsync();

            item.Completed = status;
            await database.UpdateAsync(item);
        }

        public static async Task SaveDownload(Download data)
        {
            CheckDatabase();

            // An existing row with the same primary key is overwritten rather than duplicated.
            await database.InsertOrReplaceAsync(data);
        }

        public static async Task DeleteDownload(long downloadId)
        {
            CheckDatabase();

            var item = await database.Table<Download>().Where(x => x.Id == downloadId).FirstOrDefaultAsync();

            // Both download receivers handle a failed download, so the other one may have removed it already.
            if (item != null)
            {
                await database.DeleteAsync(item);
            }
        }

        public static async Task<ViewStat> GetLatestViewStat(long videoId)
        {
            CheckDatabase();

            // Every view stat is loaded with its children and filtered here. The latest one is the
            // one with the highest Id among those with a nonzero EndPosition.
            var all = await database.GetAllWithChildrenAsync<ViewStat>();

            var stat = all.Where(x => x.EndPosition > 0 && x.VideoId == videoId).OrderByDescending(x => x.Id);

            return stat.FirstOrDefault();
        }

        public static async Task<List<ViewStat>> GetUnsynchronizedViewStats()
        {
            CheckDatabase();

            return await database.Table<ViewStat>().Where(x => x.Synchronized == false).ToListAsync();
        }

        public static async Task UpdateViewStats(IEnumerable<ViewStat> stats)
        {
            CheckDatabase();

            // Each stat is written back by its primary key; children are not updated.
            await database.UpdateAllAsync(stats);
        }

        public static async Task<List<ViewStat>> GetUniqueViewStats(int count)
        {
            CheckDatabase();

            var weekAgo = DateTime.Now.AddDays(-7);

            var withRelations = await database.GetAllWithChildrenAsync<ViewStat>();

            // The rows are sorted newest first before GroupBy, and GroupBy keeps the order in
            // which keys first appear, so each group's First is that video's newest stat and Take
            // keeps the most recently watched videos. Example: A(video 1, Tue), B(video 2, Mon),
            // C(video 1, Sun) group into [A, C] and [B], giving [A, B]; with count 1 only A is
            // returned.
            var stats = withRelations.Where(x => x.EndPosition > 0 && x.VideoBlobbed != null && x.ReleaseBlobbed != null
                        && x.Video.VideoType != VideoType.Live && x.StartTime > weekAgo).OrderByDescending(x => x.StartTime).ToList()
                        .GroupBy(s => s.VideoId).Select(s => s.First()).Take(count).ToList();

            return stats;
        }

        public static async Task UpdateViewStat(Release release, Video video, long endPosition)
        {
            CheckDatabase();

            // An open stat, one whose EndPosition is still 0, for this video is completed instead
            // of adding a row.
            var item = await database.Table<ViewStat>().Where(x => x.EndPosition == 0 && x.VideoId == video.Id).FirstOrDefaultAsync();

            if (item != null)
            {
                item.EndPosition = endPosition;
                // The WithChildren variant also writes the related Video and Release objects, which
                // the plain query above leaves empty.
                item.Video = video;
                item.Release = release;
                await database.UpdateWithChildrenAsync(item);
            }
            else
            {
                // No open stat exists, so a new one is recorded as watched from position 0.
                item = new ViewStat
                {
                    StartPosition = 0,
                    EndPosition = endPosition,
                    VideoId = video.Id,
                    Video = video,
                    ReleaseId = release.Id,
                    Release = release,
                    StartTime = DateTime.UtcNow
                };

                await database.InsertWithChildrenAsync(item);
            }
        }

        public static async Task SaveViewStat(ViewStat data)
        {
            CheckDatabase();

            // Unlike SaveDownload, this always inserts a new row and writes no related objects.
            await database.InsertAsync(data);
        }

        private static void CheckDatabase()
        {
            // Lazily opens the connection with the same path and options as InitializeDatabase,
            // but without creating tables.
            if (database == null)
                database = new SQLiteAsyncConnection(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "database"), false);
        }
    }
}
