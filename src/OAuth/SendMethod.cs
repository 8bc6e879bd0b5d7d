using System.Reflection;

namespace DorreTor.OAuth
{
	/// <summary>
	/// One share target. The method is invoked on source, and oauthUrl is passed to Login when needed.
	/// </summary>
	public class SendMethod
	{
		public int id;
		public string name;
		public string oauthUrl;
		public ISend source;
		public MethodInfo method;
	}
}
