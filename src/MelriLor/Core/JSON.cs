/*
 * Static Serialise and Deserialise pass straight through to Json.Serialize and Json.Deserialize.
 */
using MiniJSON;

namespace MelriLor.Core
{
    public class JSON
    {
        public JSON()
        {
        }

        public static string Serialise(object obj)
        {
            return Json.Serialize(obj);
        }

        public static object Deserialise(string json)
        {
            return Json.Deserialize(json);
        }
    }
}
