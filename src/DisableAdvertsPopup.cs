/*
 * Shows a purchase popup for removing adverts and runs the purchase. OnScreenEntry shows the
 * normal panel with the store's localised price. When that price is empty on a Windows player or
 * editor, it shows a fixed price instead. OnDisableAdverts hides both panels, subscribes to the
 * Store's success and failure events, starts the purchase and shows a busy indicator. Whichever
 * handler fires removes both subscriptions and stops the indicator. Success then shows the thanks
 * panel, and failure sends the main flow back.
 */
using UnityEngine;
using UnityEngine.UI;
using MelriLor;

//==============================================================================================
public class DisableAdvertsPopup : UISceneBase
{
    private GameObject          node_normal;
    private GameObject          node_thanks;

    //----------------------------------------------------------------------------------------------
    // Functions

    public void OnScreenEntry()
    {
        // These panels are looked up on each entry, and the purchase handlers rely on them being
        // set.
        node_normal                                 = transform.FindChild( "PanelNormal" ).gameObject;
        node_thanks                                 = transform.FindChild( "PanelThanks" ).gameObject;

        node_normal.SetActive( true );
        node_thanks.SetActive( false );

        Text price_text_node                        = node_normal.transform.FindChild( "price_text" ).gameObject.GetComponent<Text>();
        string price_text                           = MelriLor.Store.StoreManager.GetProduct( "com.melrilor.fl.disableads" ).LocalisedPrice;

        if (price_text != string.Empty)
        {
            price_text_node.text                    = price_text;
        }
        else if (price_text == string.Empty && (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor))
        {
            // Running on Windows so we don't have a product in IAP console, fake the price
            price_text                              = "$3.00";
        }

        price_text_node.text                        = price_text;
    }

    //----------------------------------------------------------------------------------------------
    public void OnDisableAdverts()
    {
        // Both panels stay hidden while the purchase is in progress.
        node_normal.SetActive( false );
        node_thanks.SetActive( false );

        // Subscribes before starting the purchase, so a result raised during PurchaseDisableAds is
        // still handled.
        Singleton<Store>.Instance.DisableAdsPurchasedEvent          += OnDisableAdsPurchased;
        Singleton<Store>.Instance.DisableAdsPurchaseFailedEvent     += OnDisableAdsPurchaseFailed;
        Singleton<Store>.Instance.PurchaseDisableAds();

        Handheld.SetActivityIndicatorStyle( AndroidActivityIndicatorStyle.Large );
        Handheld.StartActivityIndicator();
    }

    //----------------------------------------------------------------------------------------------
    private void OnDisableAdsPurchased()
    {
        // Removes both handlers, so one purchase attempt gets one response.
        Singleton<Store>.Instance.DisableAdsPurchasedEvent      -= OnDisableAdsPurchased;
        Singleton<Store>.Instance.DisableAdsPurchaseFailedEvent -= OnDisableAdsPurchaseFailed;
        Handheld.StopActivityIndicator();

        node_thanks.SetActive( true );
    }

    //----------------------------------------------------------------------------------------------
    private void OnDisableAdsPurchaseFailed()
    {
        Singleton<Store>.Instance.DisableAdsPurchasedEvent      -= OnDisableAdsPurchased;
        Singleton<Store>.Instance.DisableAdsPurchaseFailedEvent -= OnDisableAdsPurchaseFailed;
        Handheld.StopActivityIndicator();

        // A failed purchase leaves the popup through the main flow's "common_back" trigger.
        ui_controller.SetMainFlowTrigger( "common_back" );
    }

}
