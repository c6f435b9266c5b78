// Stand-in for Steamworks.NET (Steam is not running): see README.md
namespace Steamworks
{
	// Steam is not running, so a registered callback never fires.
	public sealed class Callback<T> where T : struct
	{
		public delegate void DispatchDelegate(T param);

		public Callback(DispatchDelegate func)
		{
		}

		public static Callback<T> Create(DispatchDelegate func)
		{
			return new Callback<T>(func);
		}
	}
}
