// Namespaces that files import and that hold nothing else in this build.
namespace MelriLor.Network { internal static class NamespaceMarker { } }
namespace MelriLor.Diagnostics { internal static class NamespaceMarker { } }
namespace MelriLor.FenbeLio.Services.Cloud { internal static class NamespaceMarker { } }
namespace MelriLor.FenbeLio.Services.Online { internal static class NamespaceMarker { } }
