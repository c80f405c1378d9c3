/*
 * Shows one leaderboard row in Unity UI. SetScore picks either the filled layout or the
 * placeholder layout depending on whether a score is given, then writes rank, score and name, sets
 * the colours, and calls RefreshImage. RefreshImage shows the loaded profile picture with its mask
 * and shadow, or an empty placeholder when no picture is available. SetEmpty shows only the
 * placeholder layout.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardUIEntry : MonoBehaviour
{
    [SerializeField]
    Image m_bg                  = null;
    [SerializeField]
    Image m_profileImage        = null;
    [SerializeField]
    Image m_profileImageMask    = null;
    [SerializeField]
    Image m_profileImageEmpty   = null;
    [SerializeField]
    Image m_rankShadowImage     = null;
    [SerializeField]
    Text m_rankText             = null;
    [SerializeField]
    Text m_scoreText            = null;
    [SerializeField]
    Text m_playerNameText       = null;
    [SerializeField]
    Image m_lineImage           = null;

    [SerializeField]
    GameObject m_activeRoot     = null;
    [SerializeField]
    GameObject m_inactiveRoot   = null;
    
    [SerializeField]
    bool m_isFirst              = false;

    //------------------------------------

    public void SetScore(MelriLor.FenbeLio.Services.LeaderboardScore leaderboardScore, bool isPlayer)
    {
        // Both roots follow the same null test, so exactly one of them is visible.
        m_activeRoot.SetActive(leaderboardScore != null);
        m_inactiveRoot.SetActive(leaderboardScore == null);

        if (leaderboardScore != null)
        {
            m_rankText.text     = leaderboardScore.Rank.ToString();
            m_scoreText.text    = leaderboardScore.Score.ToString();
            m_playerNameText.text =  leaderboardScore.Alias;
            // The first-place text colour comes from the m_isFirst value set in the inspector, not
            // from the score's rank.
            m_playerNameText.color = m_isFirst ? GameDefines.LeaderboardTextColourFirst : GameDefines.LeaderboardTextColourNormal;
            m_bg.color = isPlayer ? GameDefines.LeaderboardBGColourPlayer : GameDefines.LeaderboardBGColourNormal;

            if (m_lineImage != null)
            {
                // The line image is optional; when present, it is hidden for rank 0.
                m_lineImage.enabled = (leaderboardScore.Rank != 0);
            }
            
            RefreshImage(leaderboardScore.UserID, isPlayer);
        }
    }

    public void RefreshImage(double user_id, bool is_player)
    {
        Sprite loaded_image = Singleton<ProfileImageManager>.Instance.GetFacebookProfileImage(user_id);
        // Unity's bool conversion on Object is false both for null and for a destroyed sprite.
        if (loaded_image)
        {
            m_profileImage.enabled = true;
            m_profileImage.sprite = loaded_image;
            m_profileImageEmpty.enabled = false;
            m_profileImageMask.enabled = true;
            m_rankShadowImage.enabled = true;
            if (is_player)
            {
                // Byte channels divided by 255 give Unity's 0 to 1 range, for example 216 becomes
                // about 0.85.
                m_profileImageMask.color = new Color(216/255.0f, 122/255.0f, 113/255.0f);
            }
            else
            {
                m_profileImageMask.color = BackgroundScript.bg_colour_red;
            }
        }
        else
        {
            // Without a picture, the mask and rank shadow are hidden along with it and the empty
            // placeholder takes its place.
            m_profileImage.enabled = false;
            m_profileImageEmpty.enabled = true;
            m_profileImageMask.enabled = false;
            m_rankShadowImage.enabled = false;
        }
    }

    public void SetEmpty()
    {
        // Gives the same layout as SetScore with a null score, but leaves all text and images
        // untouched.
        m_activeRoot.SetActive(false);
        m_inactiveRoot.SetActive(true);
    }
}
