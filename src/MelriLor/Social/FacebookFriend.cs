/*
 * Builds a friend record from one parsed Facebook JSON dictionary, pulling the picture URL from
 * its nested picture/data/url path via FacebookHelpers.
 */
using System.Collections.Generic;

namespace MelriLor.Social
{
    public class FacebookFriend
    {
        public FacebookFriend()
        {
        
        }
        
        public string Name { get; private set; }
        public string ID  { get; private set; }
        public string PictureURL { get; private set; }
        
        public static FacebookFriend CreateFromDictionary(IDictionary<string, object> fbDict)
        {
            object idObj;
            // Without an id the entry yields null rather than a friend, so callers must skip null
            // results.
            if(fbDict != null && fbDict.TryGetValue("id", out idObj))
            {
                object nameObj;
                
                string id = idObj as string;                
                string name = string.Empty;
                if(fbDict.TryGetValue("name", out nameObj))
                {
                    // A name that is present but not a string ends up null, unlike a missing name,
                    // which stays empty.
                    name = nameObj as string;
                }
                string pictureUrl = FacebookHelpers.GetMemberFromSubTree(fbDict, "picture", "data", "url") as string;
            
                return new FacebookFriend() { Name = name, ID = id, PictureURL = pictureUrl };
            }
            
            return null;
        }
        
        public override string ToString ()
        {
            return string.Format ("[FacebookFriend: Name={0}, ID={1}, PictureURL={2}]", Name, ID, PictureURL);
        }
    }
}
