// A namespace that game files import and that holds nothing else in this build.
namespace MelriLor.FenbeLio.Core { internal static class NamespaceMarker { } }
