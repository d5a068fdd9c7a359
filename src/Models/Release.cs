/*
 * Describes a release with its title, synopsis, directors, date, type, and genre and language ids,
 * plus its channels and covers. ToString returns the title, and GenreId can be present without the
 * Genre object being loaded.
 */
using System;
using System.Collections.Generic;

namespace Nordador.Models
{
	public class Release
	{
		public long Id { get; set; }

		public string Title { get; set; }

		public string Synopsis { get; set; }

		public string Directors { get; set; }

		public DateTime ReleaseDate { get; set; }

		public ReleaseType ReleaseType { get; set; }

		public long GenreId { get; set; }

		public virtual Genre Genre { get; set; }

		public long LanguageId { get; set; }

		public List<ReleaseChannel> Channels { get; set; }

		public List<Cover> Covers { get; set; }

		public override string ToString()
		{
			return Title;
		}
	}
}
