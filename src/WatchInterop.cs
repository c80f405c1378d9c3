/*
 * Reports no watch games: the count is always zero, each record string is empty, and clearing does
 * nothing.
 */
using UnityEngine;

public class WatchInterop : Singleton<WatchInterop>
{
	public int GetNumWatchGames()
	{
		return 0;
	}
	
	public string GetWatchGameString(int index)
	{
		return string.Empty;
	}
	
	public void ClearWatchGames()
	{
		
	}
}
