/*
 * Base of the server services: Start keeps the request manager that subclasses send their requests
 * through.
 */
namespace MelriLor.FenbeLio
{
    public abstract class OnlineService
    {
        protected IRequestManager m_requestManager;

        public virtual void Start(IRequestManager requestManager, IOnlineServiceManager serviceManager)
        {
            m_requestManager = requestManager;
        }
    }
}
