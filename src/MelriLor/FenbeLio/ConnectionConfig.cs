using System;

namespace MelriLor.FenbeLio
{
    // Scene data: where the server is, e.g. "http://127.0.0.1:8080".
    [Serializable]
    public class ConnectionConfig
    {
        public string ServerURL;
    }
}
