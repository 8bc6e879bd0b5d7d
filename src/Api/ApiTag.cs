namespace DorreTor.Api
{
	/// <summary>
	/// A tag: its name and the url of the ApiList of its pictures.
	/// </summary>
	public class ApiTag
	{
		public string name { get; set; }

		public string url { get; set; }
	}
}
