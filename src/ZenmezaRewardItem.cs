/*
 * Drives one entry in a rewards list. Its buttons toggle redeem, details and terms panels so at
 * most one is open. The redeem action checks connectivity, raises the input shield and posts the
 * reward index and typed email through the Zenmeza SDK. The ZenmezaManager found in Start shows
 * the offline popup and records the reward name for its redemption result handlers.
 */
using UnityEngine;
using UnityEngine.UI;
using MelriLor.Core;

public class ZenmezaRewardItem : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        if(redeem_email_input_obj)
        {
            redeem_email_input = redeem_email_input_obj.GetComponent<InputField>();
        }

        // The scene needs an active GameObject named ZenmezaManager carrying that component for
        // this lookup to succeed.
        zenmeza_manager = GameObject.Find("ZenmezaManager").GetComponent<ZenmezaManager>();      
    }

    public void OnDetailsButtonClick()
    {
        PanelButtonClicked(false, true, false);
    }

    public void OnRedeemButtonClick()
    {
        PanelButtonClicked(true, false, false);
    }

    public void OnToSButtonClick()
    {
        PanelButtonClicked(false, false, true);
    }

    /// <summary>
    /// The flagged section toggles and every other section closes. For example, with redeem open,
    /// clicking details opens details and closes redeem, and clicking redeem again closes it.
    /// </summary>
    public void PanelButtonClicked(bool redeem_button, bool details_button, bool tos_button)
    {
        if(redeem_section != null)
        {
            if(redeem_button)
            {
                redeem_button = !redeem_section.activeSelf;
            }

            redeem_section.SetActive(redeem_button);
        }

        if(details_section != null)
        {
            if(details_button)
            {
                details_button = !details_section.activeSelf;
            }

            details_section.SetActive(details_button);
        }

        if(tos_section != null)
        {
            if(tos_button)
            {
                tos_button = !tos_section.activeSelf;
            }

            tos_section.SetActive(tos_button);
        }
    }

    public void OnRedeemRewardButtonClick()
    {
        // Without the email field nothing is sent.
        if(redeem_email_input == null)
            return;

        if(NetworkState.CurrentState != NetworkState.Status.Online)
        {
            // Launch popup
            if(zenmeza_manager != null)
            {
                zenmeza_manager.LaunchFeedbackPopup("ID_REDEEM_OFFLINE");
            }
            return;
        }

        // Switch on the overall input shield
        if(input_shield != null)
        {
            input_shield.SetActive(true);
        }
        
        // The shield goes up before posting; ZenmezaManager's redemption result handlers switch
        // off the shield assigned to the manager.
        Zenmeza.PostUserRewardEmailRedemption(reward_item_index, redeem_email_input.text);

        if(zenmeza_manager != null)
        {
            // The name is recorded after the post, so it must be in place before the SDK's result
            // handler runs.
            zenmeza_manager.SetCurrentRewardBeingRedeemed(product_name.text);
        }
    }

    public GameObject redeem_section;
    public GameObject details_section;
    public GameObject tos_section;
    /// <summary>
    /// This index identifies the reward to the SDK when redeeming.
    /// </summary>
    public int reward_item_index = 0;
    public GameObject redeem_email_input_obj = null;
    private InputField redeem_email_input = null;
    public GameObject input_shield = null;
    public Text product_name = null;

    private ZenmezaManager zenmeza_manager = null;
}
