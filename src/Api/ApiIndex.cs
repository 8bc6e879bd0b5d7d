using System.Collections.Generic;

namespace DorreTor.Api
{
	public class Category
	{
		public string name { get; set; }
		/// <summary>
		/// The categories in this group. They are ApiCategory items, so each one can announce
		/// changes to its selection state.
		/// </summary>
		public List<ApiCategory> api { get; set; }
	}
	public class Special
	{
		public string name { get; set; }

		public string api { get; set; }

		public List<ApiSpecial> data { get; set; }
	}
	public class Theme
	{
		public string name { get; set; }

		public string api { get; set; }

		public string pic { get; set; }

		public string url { get; set; }

		public int size { get; set; }
	}
}
