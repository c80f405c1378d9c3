/*
 * Callback shape for reporting progress on an id, with success returned as a bool.
 */
using System;

namespace GooglePlayGames
{
    internal delegate void ReportProgress(string id, double progress, Action<bool> callback);
}
