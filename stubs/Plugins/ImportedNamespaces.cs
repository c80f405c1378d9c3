// Stands in for namespaces that the project's files only import (Prime31's P31, P31RestKit, Prime31, Extensions, and
// ThirdParty.Json.LitJson for the framework assembly, which does not compile the game's LitJson fragment).
namespace P31 { internal class Marker { } }
namespace P31RestKit { internal class Marker { } }
namespace Prime31 { internal class Marker { } }
namespace Extensions { internal class Marker { } }
namespace ThirdParty.Json.LitJson { internal class PluginsMarker { } }
