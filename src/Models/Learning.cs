/*
 * Wraps a single release object and nothing else.
 */
namespace Nordador.Models
{
	public class Learning
	{
		public Release Release { get; set; }
	}
}
