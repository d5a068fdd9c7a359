/*
 * Groups the videos of one release under a named channel of a given type, and links back to the
 * release through ReleaseId.
 */
using System.Collections.Generic;

namespace Nordador.Models
{
	public class ReleaseChannel
	{
		public long Id { get; set; }

		public string Name { get; set; }

		public long ReleaseId { get; set; }

		public Release Release { get; set; }

		public ReleaseChannelType ChannelType { get; set; }

		public List<Video> Videos { get; set; }
	}
}
