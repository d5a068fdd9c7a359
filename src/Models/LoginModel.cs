/*
 * Groups a sign-in provider with its token and the user's email and name.
 */
namespace Nordador.Models
{
	public class LoginModel
	{
		public string Provider { get; set; }

		public string Token { get; set; }

		public string Email { get; set; }

		public string Name { get; set; }
	}
}
