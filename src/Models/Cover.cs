/*
 * Describes one cover image and thumbnail of a release, with its orientation; VideoId is nullable,
 * so a cover need not belong to a single video. ToString gives "image - orientation".
 */
using SQLite;
using Newtonsoft.Json;
using Nordador;

namespace Nordador.Models
{
	public class Cover
	{
		public long Id { get; set; }

		public Orientation Orientation { get; set; }

		public string Image { get; set; }

		public string Thumbnail { get; set; }

		public long ReleaseId { get; set; }

		public virtual Release Release { get; set; }

		public long? VideoId { get; set; }

		public virtual Video Video { get; set; }

		public override string ToString()
		{
			return string.Format("{0} - {1}", Image, Orientation);
		}
	}
}
