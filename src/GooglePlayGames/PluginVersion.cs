/*
 * Holds the games-service plugin's version constants as compile-time values, given in string, key
 * and integer forms.
 */
using GooglePlayGames;

namespace GooglePlayGames
{
	/// <summary>
	/// Plugin version.
	/// </summary>
	public class PluginVersion
	{
		public const string VersionKeyCPP = "00911";
		public const string VersionKeyU5 = "00915";
		public const int VersionInt = 2336;
		public const string VersionString = "0.9.20";
		public const string VersionKey = "00920";
		public const int MinGmsCoreVersionCode = 0;
	}
}
