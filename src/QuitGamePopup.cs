/*
 * Quits the application when the popup's quit action fires.
 */
using UnityEngine;
using MelriLor;

public class QuitGamePopup : UISceneBase
{
	public void OnQuit()
	{
		Application.Quit();
	}
}
