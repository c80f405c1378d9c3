/*
 * Contract for a source of identity IDs and OpenID tokens. It refreshes asynchronously through a
 * callback, holds a Logins map, and raises an event when the identity changes.
 */
using System;
using System.Collections.Generic;

namespace Amazon.CognitoIdentity
{
    public interface IAmazonIdentityProvider
    {
        event EventHandler<IdentityChangedArgs> IdentityChangedEvent;

        string getProviderName();

        void RefreshAsync(Amazon.Runtime.AmazonServiceCallback callback, object state);

        string GetCurrentIdentityId();

        string GetCurrentOpenIdToken();

        Dictionary<string, string> Logins { get; set; }
    }
}
