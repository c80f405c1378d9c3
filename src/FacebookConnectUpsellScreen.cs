/*
 * Asks the player to connect their profile through a social sign-in. Entering the screen shows the
 * Upsell panel and tells UpsellManager to defer this upsell. OnSignIn starts the sign-in and at
 * once swaps to the Thanks panel without waiting for its result.
 */
using UnityEngine;
using UnityEngine.UI;
using MelriLor;

//==============================================================================================
public class FacebookConnectUpsellScreen : UISceneBase
{
    private GameObject          node_normal;
    private GameObject          node_thanks;
    //----------------------------------------------------------------------------------------------
    // Functions

    public void OnScreenEntry()
    {
        node_normal                             = transform.FindChild( "Upsell" ).gameObject;
        node_thanks                             = transform.FindChild( "Thanks" ).gameObject;

        node_normal.SetActive( true );
        node_thanks.SetActive( false );

        // Runs on every entry, whether or not the player signs in.
        Singleton<UpsellManager>.Instance.SetFacebookConnectLater();
    }

    //----------------------------------------------------------------------------------------------
    public void OnSignIn()
    {
        Singleton<ProfileManager>.Instance.SignInWithFacebook( null );

        // The swap to Thanks happens right after the call, not when sign-in finishes.
        node_normal.SetActive( false );
        node_thanks.SetActive( true );
    }
}
