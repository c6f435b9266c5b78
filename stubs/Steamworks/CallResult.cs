// Stand-in for Steamworks.NET (Steam is not running): see README.md
namespace Steamworks
{
	// Steam is not running, so no call is ever answered and the handler never runs.
	public sealed class CallResult<T> where T : struct
	{
		public delegate void APIDispatchDelegate(T param, bool bIOFailure);

		public CallResult(APIDispatchDelegate func = null)
		{
		}

		public static CallResult<T> Create(APIDispatchDelegate func = null)
		{
			return new CallResult<T>(func);
		}

		public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
		{
		}
	}
}
