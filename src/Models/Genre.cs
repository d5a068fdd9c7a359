/*
 * Names a genre in English and Swahili and lists its releases; ToString returns the English name.
 */
using System.Collections.Generic;

namespace Nordador.Models
{
	public class Genre
	{
		public long Id { get; set; }

		public string Name { get; set; }

		public string SwahiliName { get; set; }

		public List<Release> Releases { get; set; }

		public override string ToString()
		{
			return Name;
		}
	}
}
