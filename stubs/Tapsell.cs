// Stands in for the Tapsell video-ad SDK: no ad is available, so the callback gets 0.
using System;

public static class Tapsell
{
	public static void ShowAd (Action<int> cb)
	{
		cb (0);
	}
}
