/*
 * Describes one encoded file of a video, with its name, format, frame rate, pixel size and byte
 * size, linked to the video by VideoId.
 */
namespace Nordador.Models
{
	public class VideoFile
	{
		public long Id { get; set; }

		public string Filename { get; set; }

		public string Format { get; set; }

		public string FrameRate { get; set; }

		public int Width { get; set; }

		public int Height { get; set; }

		public long FileSize { get; set; }

		public long VideoId { get; set; }

		public Video Video { get; set; }
	}
}
