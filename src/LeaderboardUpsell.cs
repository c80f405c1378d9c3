/*
 * Handles the invite-friends button. After the click sound, it acts only when the current user's
 * primary auth service type is "facebook"; other users get no further action. When Facebook is not
 * logged in, it starts a login with DoInviteFriends as the callback; when already logged in, it
 * calls DoInviteFriends directly with null.
 */
using UnityEngine;

using MelriLor.FenbeLio;
using MelriLor.FenbeLio.Services;
using MelriLor.Social;

public class LeaderboardUpsell : MonoBehaviour
{
    public void OnButtonPress_InviteFriends()
    {
        Singleton<AudioController>.Instance.PlayMenuButtonClick();

        UserService userService = CoreObjectManager.ServiceManager.GetService<UserService>();
        User user = userService.CurrentUser;
        if (user.PrimaryAuthService.Type == "facebook")
        {
            if (!MelriLor.Social.FacebookManager.Instance.IsLoggedIn)
            {
                MelriLor.Social.FacebookManager.Instance.Login(DoInviteFriends);
            }
            else
            {
                DoInviteFriends(null);
            }
        }
    }

    public void DoInviteFriends(FacebookRequest loginRequest)
    {
        // A null request means no login was needed; otherwise it only sends invites when the login
        // finished without error.
        if (loginRequest == null || (loginRequest.IsComplete && !loginRequest.IsErrored))
        {
            Data.StringTableData stringTable = Data.Database.Instance.GetData<Data.StringTableData>();

            // Title and message are keys translated through the shared string table before going
            // into the request config.
            string title = stringTable.Translate(GameDefines.FacebookInviteMessageTitle);
            string message = stringTable.Translate(GameDefines.FacebookInviteMessageText);
            FacebookAppRequestConfig config = new FacebookAppRequestConfig(message, null, null, null, null, string.Empty, title);

            MelriLor.Social.FacebookManager.Instance.AppRequest(config, null);
        }
    }
}
