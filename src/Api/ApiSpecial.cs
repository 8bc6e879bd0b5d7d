using System.Collections.Generic;

namespace DorreTor.Api
{
	/// <summary>
	/// A topic: its name and the url of the ApiList behind it.
	/// </summary>
	public class ApiSpecial
	{
		public string name { get; set; }

		public string detail { get; set; }
	}

	/// <summary>
	/// A page of topics; link.next leads to the next page.
	/// </summary>
	public class ApiSpecials
	{
		public List<ApiSpecial> data { get; set; }

		public ApiLink link { get; set; }
	}
}
