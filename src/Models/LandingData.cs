/*
 * Pairs one release with a list of genres in a single object.
 */
using System.Collections.Generic;

namespace Nordador.Models
{
	public class LandingData
	{
		public Release Release { get; set; }

		public List<Genre> Genres { get; set; }
	}
}
