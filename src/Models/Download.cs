/*
 * Records one video download, stored as a SQLite row, with the release serialized as text, the
 * target file, and byte counters for progress.
 */
using SQLite;
using System;

namespace Nordador.Models
{
	public class Download
	{
		/// <summary>
		/// There is no AutoIncrement, so the caller must assign a unique Id, and SQLite rejects a
		/// duplicate key.
		/// </summary>
		[PrimaryKey]
		public long Id { get; set; }

		public string ReleaseData { get; set; }

		public bool Completed { get; set; }

		public long VideoId { get; set; }

		public long ReleaseId { get; set; }

		public string Filename { get; set; }

		public string Url { get; set; }

		public long FileSize { get; set; }

		public DateTime Initiated { get; set; }

		public string Title { get; set; }

		public long BytesDownloaded { get; set; }

		public long TotalBytes { get; set; }
	}
}
