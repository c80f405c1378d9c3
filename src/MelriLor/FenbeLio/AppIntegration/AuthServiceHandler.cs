using System;
using UnityEngine;

namespace MelriLor.FenbeLio.AppIntegration
{
    // A sign-in service (e.g. Facebook) on a scene object; it registers with AuthServiceManager under AuthServiceName.
    public abstract class AuthServiceHandler : MonoBehaviour
    {
        public delegate void Authenticated(bool success, string token);

        public event Action<AuthServiceHandler> AuthInvalidated;

        public abstract string AuthServiceName { get; }

        public abstract void AuthenticateUser(bool presentUi, Authenticated onAuth);

        protected virtual void Awake()
        {
            AuthServiceManager.Instance.RegisterAuthService(this);
        }

        public void InvokeAuthInvalidated()
        {
            if (AuthInvalidated != null)
                AuthInvalidated(this);
        }
    }
}
