/*
 * Formats a byte count in binary units: 1,073,741,824 and up as GB, 1,048,576 as MB, 1,024 as KB,
 * otherwise bytes; 1536 gives 1.5KB.
 */
namespace Nordador
{
    public static class Extensions
    {
        public static string FormatFileSize(this long fileSize)
        {
            if (fileSize >= 0x40000000)
            {
                return $"{fileSize / (1.0 * (1 << 30)):#,###.##}GB";
            }
            else if (fileSize >= 0x100000)
            {
                return $"{fileSize / (1.0 * (1 << 20)):#,###.##}MB";
            }
            else if (fileSize >= 0x400)
            {
                return $"{fileSize / (1.0 * (1 << 10)):#,###.##}KB";
            }
            else
            {
                // Values below 1024, negatives included, land here; the 0 placeholder prints zero
                // as 0B.
                return $"{fileSize:#,##0.##}B";
            }
        }
    }
}
