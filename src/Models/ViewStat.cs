/*
 * Records one viewing session of a video, from a start position to an end position, with device
 * details. It is stored in SQLite and also serialized to JSON.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using Newtonsoft.Json;

namespace Nordador.Models
{
	public class ViewStat
	{
		/// <summary>
		/// This is a local auto-increment key and is left out of the JSON.
		/// </summary>
		[PrimaryKey, AutoIncrement]
		[JsonIgnore]
		public long Id { get; set; }

		public DateTime StartTime { get; set; }

		public long StartPosition { get; set; }

		public long EndPosition { get; set; }

		public long VideoId { get; set; }

		/// <summary>
		/// SQLite-Net Extensions stores this object as text in VideoBlobbed. The object and its
		/// blob are both excluded from JSON, so only VideoId is sent; Release is handled the same
		/// way.
		/// </summary>
		[TextBlob("VideoBlobbed")]
		[JsonIgnore]
		public Video Video { get; set; }

		[JsonIgnore]
		public string VideoBlobbed { get; set; }

		public long ReleaseId { get; set; }

		[TextBlob("ReleaseBlobbed")]
		[JsonIgnore]
		public Release Release { get; set; }

		[JsonIgnore]
		public string ReleaseBlobbed { get; set; }

		public string Platform { get; set; }

		public string Model { get; set; }

		public string Product { get; set; }

		public string OsVersion { get; set; }

        public string Country { get; set; }

        public bool Synchronized { get; set; }
    }
}
