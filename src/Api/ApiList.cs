/*
 * Property bags for a list answer: items in data, paging strings in ApiLink, and the nested Url,
 * Color and ApiFav groups. The one computed member is IsAd, read from clickto.
 */
using System.Collections.Generic;

namespace DorreTor.Api
{
	public class ApiLink
	{
		public string prev { get; set; }


		public string self { get; set; }


		public string next { get; set; }

	}

	public class ApiList
	{
		public string name { get; set; }

		public string color { get; set; }

		public string type { get; set; }

		public List<ApiItem> data { get; set; }

		public List<ApiList.Color> colorlist { get; set; }

		public List<ApiTag> tags { get; set; }

		public ApiLink link { get; set; }

		public ApiList.Url url { get; set; }

		public string description { get; set; }

		public string image { get; set; }

		public bool recommend { get; set; }

		public List<ApiClickto> clickto { get; set; }

		/// <summary>
		/// True only when clickto is non-null and holds at least one entry; null and empty both
		/// give false, so the check never throws.
		/// </summary>
		public bool IsAd
		{
			get
			{
				return this.clickto != null && this.clickto.Count > 0;
			}
		}

		public ApiList.ApiFav loved { get; set; }

		public ApiList.ApiFav download { get; set; }

		public ApiList.ApiFav share { get; set; }

		public ApiList.ApiFav puzzle { get; set; }

		public string word { get; set; }

		public class Url
		{
			public string hot { get; set; }

			public string newest { get; set; }

			public string recommend { get; set; }
		}

		public class Color
		{
			public int id { get; set; }

			public string name { get; set; }

			public string url { get; set; }
		}
		/// <summary>
		/// Shared by loved, download, share and puzzle, each pairing an api string with count and
		/// limit.
		/// </summary>
		public class ApiFav
		{
			public string api { get; set; }

			public int count { get; set; }

			public int limit { get; set; }
		}
	}
}
