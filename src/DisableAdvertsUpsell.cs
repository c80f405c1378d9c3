/*
 * Shows an upsell for removing adverts when the screen opens. It picks the English or the
 * International panel from the system language, and fills that panel's text with a translated
 * blurb that has the store's localised price inserted. When that price is empty on a Windows
 * player or editor, a fixed price is used instead. Each entry also tells UpsellManager to defer
 * this upsell. OnDisableAds only changes the background.
 */
using UnityEngine;
using UnityEngine.UI;
using MelriLor;

//==============================================================================================
public class DisableAdvertsUpsell : UISceneBase
{
	//----------------------------------------------------------------------------------------------
	// Functions

	public void OnScreenEntry()
	{
        GameObject english_node                 = transform.FindChild( "Panel/English" ).gameObject;
        GameObject international_node           = transform.FindChild( "Panel/International" ).gameObject;

        Text text_node                          = null;

        // Any system language other than English uses the International panel.
        if (Application.systemLanguage == SystemLanguage.English)
        {
            english_node.SetActive( true );
            international_node.SetActive( false );

            text_node                           = english_node.transform.FindChild( "price_text" ).gameObject.GetComponent<Text>();
        }
        else
        {
            english_node.SetActive( false );
            international_node.SetActive( true );

            text_node                           = international_node.transform.FindChild( "price_text" ).gameObject.GetComponent<Text>();
        }

        // The text is filled only when a price_text object was found.
        if (text_node)
        {
            string price_text                   = MelriLor.Store.StoreManager.GetProduct( "com.melrilor.fl.disableads" ).LocalisedPrice;
            if (price_text != string.Empty)
            {
                text_node.text                  = price_text;
            }
            else if (price_text == string.Empty && (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor))
            {
                // Running on Windows so we don't have a product in IAP console, fake the price
                price_text                      = "$3.00";
            }

            Data.StringTableData string_data    = Data.Database.Instance.GetData< Data.StringTableData >();
            // The translated blurb is a format string, and the price replaces its {0} slot.
            text_node.text                      = string.Format( string_data.Translate( "ID_DISABLE_ADVERTS_UPSELL_BLURB" ), price_text );
        }

        // Runs on every entry, whether or not the player buys.
        Singleton<UpsellManager>.Instance.SetDisableAdvertsLater();
	}

    //----------------------------------------------------------------------------------------------
    public void OnDisableAds()
    {
        Singleton<UIController>.Instance.TransitionBackgroundToBeige();
    }
}
