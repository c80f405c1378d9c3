using System.Collections;

namespace MelriLor.FenbeLio
{
    // The result of a service call: completed by the service when the answer is handled; a coroutine waits with Wait().
    public class AsyncFenbeLioOperation<T>
    {
        private Request m_request;
        private bool m_complete;
        private T m_result;

        public AsyncFenbeLioOperation(Request request)
        {
            m_request = request;
        }

        // A bool result of false counts as a failure.
        public bool IsSuccessful
        {
            get { return m_complete && (m_request == null || m_request.IsSuccessful) && !false.Equals(m_result); }
        }

        public void Complete(T result)
        {
            m_result = result;
            m_complete = true;
        }

        public IEnumerator Wait()
        {
            while (!m_complete)
                yield return null;
        }
    }
}
