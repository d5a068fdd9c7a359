/*
 * Describes one video in a release channel, with DASH, HLS, RTMP and Smooth Streaming links, its
 * encoded files, its covers, and episode and ranking metadata.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Nordador;

namespace Nordador.Models
{
	public class Video
	{
		public long Id { get; set; }

		public long ReleaseChannelId { get; set; }

		/// <summary>
		/// This is skipped in JSON, so serializing a channel's Videos does not loop back through
		/// each video's ReleaseChannel.
		/// </summary>
		[JsonIgnore]
		public ReleaseChannel ReleaseChannel { get; set; }

		public string Title { get; set; }

		public string Filename { get; set; }

		public DateTime? UploadDate { get; set; }

		public VideoType VideoType { get; set; }

		public List<Cover> Covers { get; set; }

		public string DashLink { get; set; }

		public string HlsLink { get; set; }

		public string RtmpLink { get; set; }

        public string SmoothStreamingLink { get; set; }

		public bool StreamStarted { get; set; }

		public string HlsPlaylist { get; set; }

		public List<VideoFile> VideoFiles { get; set; }

		public string Duration { get; set; }

		/// <summary>
		/// This stays -1 unless it is set or present in the JSON being deserialized, so -1 marks a
		/// missing episode number; Ranking works the same way.
		/// </summary>
		public int EpisodeNumber { get; set; } = -1;

		public int Ranking { get; set; } = -1;
	}
}
