/*
 * Bridges the Facebook SDK login into the app's auth service contract: a login started through
 * FacebookManager reports FB.IsLoggedIn and FB.AccessToken to the caller's callback once its
 * request completes.
 */
using Facebook;
using MelriLor.Social;

public class FacebookAuthHandler : MelriLor.FenbeLio.AppIntegration.AuthServiceHandler
{
	public FacebookAuthHandler()
	{
	}
	
    public void Start()
    {
        // Invalidations are forwarded only after Start has run.
        MelriLor.Social.FacebookManager.Instance.LoginInvalidated += InvokeAuthInvalidated;
    }
    
	public override void AuthenticateUser(bool presentUi, MelriLor.FenbeLio.AppIntegration.AuthServiceHandler.Authenticated onAuth)
	{
        MelriLor.Social.FacebookManager.Instance.Login((FacebookRequest fbReq) => { OnAuthed(fbReq, onAuth); } );
	}
    
    override public string AuthServiceName
    {
        get { return "facebook"; }
    }

    void OnAuthed(FacebookRequest request, MelriLor.FenbeLio.AppIntegration.AuthServiceHandler.Authenticated onAuth)
    {
        onAuth(FB.IsLoggedIn, FB.AccessToken);
    }
}
