/*
 * Reports external storage figures in bytes and sums the file sizes under a directory tree. Both
 * storage queries first check that external storage is mounted and return 0 if it is not;
 * otherwise they multiply a StatFs block count by the block size.
 */
using Android.App;
using Android.OS;
using Java.IO;

namespace Nordador.Helpers
{
    public static class StorageUtility
    {
        public static bool ExternalMemoryAvailable()
        {
            return Environment.ExternalStorageState.Equals("mounted");
        }

        public static long GetAvailableExternalMemorySize()
        {
            if (ExternalMemoryAvailable())
            {
                StatFs stat = new StatFs(Environment.ExternalStorageDirectory.Path);
                long blockSize = stat.BlockSizeLong;
                long availableBlocks = stat.AvailableBlocksLong;
                // For example, 1,000 available blocks of 4,096 bytes give 4,096,000 bytes.
                return availableBlocks * blockSize;
            }
            else
            {
                return 0;
            }
        }

        public static long GetTotalExternalMemorySize()
        {
            if (ExternalMemoryAvailable())
            {
                StatFs stat = new StatFs(Environment.ExternalStorageDirectory.Path);
                long blockSize = stat.BlockSizeLong;
                long totalBlocks = stat.BlockCountLong;
                return totalBlocks * blockSize;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Recurses into each subdirectory and adds the length of every file it finds; a directory
        /// that does not exist counts as 0 bytes.
        /// </summary>
        public static long GetSpaceUsedByApp(global::Java.IO.File directory)
        {
            long size = 0;
            if (directory.Exists())
            {
                global::Java.IO.File[] children = directory.ListFiles();

                for (int i = 0; i < children.Length; i++)
                {
                    if (children[i].IsDirectory)
                    {
                        size += GetSpaceUsedByApp(children[i]);
                    }
                    else
                    {
                        size += children[i].Length();
                    }
                }
            }
            return size;
        }
    }
}
