/*
 * Holds a named subscription for one user id, with its start and end dates.
 */
using System;

namespace Nordador.Models
{
	public class Subscription
	{
		public long Id { get; set; }

		public string Name { get; set; }

		public DateTime StartDate { get; set; }

		public DateTime EndDate { get; set; }

		public string UserId { get; set; }
	}
}
