/*
 * Carries one announcement with English and Swahili versions of its title and message, plus an
 * optional image URL.
 */
namespace Nordador.Models
{
	public class Announcement
	{
		public long Id { get; set; }

		public string EnglishTitle { get; set; }

		public string SwahiliTitle { get; set; }

		public string EnglishMessage { get; set; }

		public string SwahiliMessage { get; set; }

        public string ImagePath { get; set; }
    }
}
