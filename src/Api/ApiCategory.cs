/*
 * Category entry; Notify passes its selected flag to the inherited Notify helper as a property
 * expression.
 */
using DorreTor.Data;

namespace DorreTor.Api
{
	public class ApiCategory : NotifyBaseClass
	{
		public string name { get; set; }

		public string url { get; set; }

		public string icon { get; set; }

		public int tid { get; set; }

		public bool selected { get; set; }


		public void Notify()
		{
			this.Notify(p => p.selected);
		}
	}
}
