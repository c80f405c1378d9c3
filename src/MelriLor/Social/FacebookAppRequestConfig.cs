/*
 * What an app request (an invite to friends) asks the social SDK for: the message and title, and
 * optionally the recipients, recipient filters, excluded ids, recipient limit and attached data.
 */
using System.Collections.Generic;

namespace MelriLor.Social
{
    public class FacebookAppRequestConfig
    {
        public readonly string Message;
        public readonly string[] To;
        public readonly List<object> Filters;
        public readonly string[] ExcludeIds;
        public readonly int? MaxRecipients;
        public readonly string Data;
        public readonly string Title;

        public FacebookAppRequestConfig(string message, string[] to, List<object> filters, string[] excludeIds, int? maxRecipients, string data, string title)
        {
            Message = message;
            To = to;
            Filters = filters;
            ExcludeIds = excludeIds;
            MaxRecipients = maxRecipients;
            Data = data;
            Title = title;
        }
    }
}
