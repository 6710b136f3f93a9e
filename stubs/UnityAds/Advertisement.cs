// Stand-in for Unity Ads, classic API (UnityEngine.Advertisements): showing a placement writes it to the log and
// reports it finished.
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult { Finished }

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
	}

	public static class Advertisement
	{
		static bool initialized;

		public static void Initialize(string gameId, bool testMode) => initialized = true;

		public static bool IsReady(string placementId) => initialized;

		public static void Show(string placementId, ShowOptions showOptions)
		{
			Debug.Log("[ads] showing " + placementId);
			showOptions?.resultCallback?.Invoke(ShowResult.Finished);
		}
	}
}
