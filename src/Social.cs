/*
 * Opens the Android share sheet with text and a PNG file, and keeps a hidden listener object whose
 * methods log share results and record successful posts as analytics events. OpenShareDialog
 * builds a SEND intent through Unity's Java bridge, wraps it in a chooser, starts it from the
 * current activity, then disposes every Java proxy it created.
 */
using UnityEngine;
using MelriLor.Core;

public class SocialShare
{
	private static GameObject s_gameObject;

	public static void OpenShareDialog( string generic_message, string twitter_message, string app_url, string image_path )
	{
		// The listener is made once and survives scene loads, so later calls reuse it.
		if( s_gameObject == null )
		{
			s_gameObject = new GameObject( "SocialShareListener" );
			s_gameObject.hideFlags = HideFlags.HideAndDontSave;
			s_gameObject.AddComponent<SocialShareListener>();
			GameObject.DontDestroyOnLoad( s_gameObject );
		}

		AndroidJavaClass unityPlayer = new AndroidJavaClass( "com.unity3d.player.UnityPlayer" );
		AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>( "currentActivity" );
		
		AndroidJavaObject intentObject = new AndroidJavaObject( "android.content.Intent", "android.intent.action.SEND" );
		// The text extra is twitter_message, a space, then app_url.
		intentObject.Call<AndroidJavaObject>( "putExtra", new object[] { "android.intent.extra.TEXT", twitter_message + " " + app_url } ).Dispose();
		
		AndroidJavaClass uriClass = new AndroidJavaClass( "android.net.Uri" );
		AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>( "parse", "file://" + image_path );
		
		intentObject.Call<AndroidJavaObject>( "putExtra", new object[] { "android.intent.extra.STREAM", uriObject } ).Dispose();
		intentObject.Call<AndroidJavaObject>( "setType", "image/png" ).Dispose();
		
		AndroidJavaObject chooserObject = intentObject.CallStatic<AndroidJavaObject>( "createChooser", intentObject, "Share" );
		currentActivity.Call( "startActivity", chooserObject );

		chooserObject.Dispose();
		uriObject.Dispose();
		uriClass.Dispose();
		intentObject.Dispose();
		currentActivity.Dispose();
		unityPlayer.Dispose();
	}
}

public class SocialShareListener : MonoBehaviour
{
	public void OnPostSent( string channel )
	{
		Log.Debug( "SocialShareListener: OnPostSent(): channel=" + channel + "\n" );
		
		// With no analytics instance, the post is only logged.
		if( MelriLor.Analytics.Analytics.Instance == null )
			return;
		
		MelriLor.Analytics.Analytics analytics = MelriLor.Analytics.Analytics.Event( "Social Share" ).AddString( "channel", channel );
		analytics.EndEvent();
	}

	public void OnPostFailed( string error )
	{
		Log.Debug( "SocialShareListener: OnPostFailed(): error=" + error + "\n" );
	}
}
