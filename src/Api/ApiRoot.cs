using System.Collections.Generic;
using System.Linq;

namespace DorreTor.Api
{
	/// <summary>
	/// The index answer: every address the program uses after the start comes from here.
	/// </summary>
	public class ApiRoot : ApiBase
	{
		public string home { get; set; }

		public string tryluck { get; set; }

		public List<Theme> theme { get; set; }

		public ApiImageHelp imagehelp { get; set; }

		public ApiTagUrls tag { get; set; }

		public ApiMore more { get; set; }

		public ApiUser user { get; set; }

		public ApiGame game { get; set; }

		public List<ApiBrowse> browse { get; set; }

		/// <summary>
		/// The browse entry with this id, or null when the answer has none.
		/// </summary>
		public ApiBrowse GetBrowse(string id)
		{
			if (this.browse == null)
			{
				return null;
			}
			return this.browse.FirstOrDefault(b => b != null && b.id == id);
		}

		public class ApiBrowse
		{
			public string id { get; set; }

			public string name { get; set; }

			public string api { get; set; }
		}

		public class ApiImageHelp
		{
			public string api { get; set; }
		}

		/// <summary>
		/// search, image and image2 hold a {kw} placeholder.
		/// </summary>
		public class ApiTagUrls
		{
			public string cloud { get; set; }

			public string search { get; set; }

			public string image { get; set; }

			public string image2 { get; set; }
		}

		/// <summary>
		/// number_download holds {id}, showinfo holds {key}.
		/// </summary>
		public class ApiMore
		{
			public string version { get; set; }

			public string loadimage { get; set; }

			public string advert_welcome { get; set; }

			public string exchange_apps { get; set; }

			public string number_download { get; set; }

			public string showinfo { get; set; }

			public string feedback { get; set; }

			public string imagehelp { get; set; }

			public string artist_history { get; set; }

			public string artist_upload { get; set; }

			public string auto_wallpaper { get; set; }

			public ApiBackground background { get; set; }

			public class ApiBackground
			{
				public string image { get; set; }
			}
		}

		public class ApiUser
		{
			public string init { get; set; }

			public string login { get; set; }

			public string account { get; set; }

			public string register { get; set; }

			public string goods { get; set; }

			public string love { get; set; }

			public string sync_state { get; set; }

			public string sync { get; set; }

			public string auto_wallpaper_options { get; set; }
		}

		public class ApiGame
		{
			public ApiFlipCard flipcard { get; set; }

			public ApiPuzzle puzzle { get; set; }

			/// <summary>
			/// ranking holds {type}: 1 classic, 2 endless.
			/// </summary>
			public class ApiFlipCard
			{
				public string ranking { get; set; }

				public string images { get; set; }

				public string set_score { get; set; }

				/// <summary>
				/// One flip-card leaderboard entry; rank starts at 1 for the top spot.
				/// </summary>
				public class Record
				{
					public int type { get; set; }

					public int rank { get; set; }

					public int time { get; set; }

					public int click { get; set; }

					public ApiGamePrizeItem.Ranking.Record.User user { get; set; }
				}
			}

			/// <summary>
			/// get_score and set_score: the best score and the posted score of a practice puzzle
			/// (PuzzleInfo); the event's pair: those of a prize event's puzzle (PuzzleInfo.Match).
			/// </summary>
			public class ApiPuzzle
			{
				public ApiEvent @event { get; set; }

				public string get_score { get; set; }

				public string set_score { get; set; }

				public class ApiEvent
				{
					public string home { get; set; }

					public string hot { get; set; }

					public string user { get; set; }

					public string get_score { get; set; }

					public string set_score { get; set; }
				}
			}
		}
	}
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
