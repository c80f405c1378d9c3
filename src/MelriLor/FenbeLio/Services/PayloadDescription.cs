/*
 * Describes one downloadable content payload and converts it to and from the dictionary form used
 * in data trees. CreateFromDataTree is the only place the properties get values, since their
 * setters are private, and ToDataTree writes the same seven keys back out.
 */
namespace MelriLor.FenbeLio.Services
{
    using System;
    using System.Collections.Generic;
    using MiniJSON;
    using UnityEngine;

    public class PayloadDescription
    {
        public PayloadDescription()
        {
        }

        /// <summary>
        /// Instances made with the public constructor have null strings and zero numbers.
        /// </summary>
        public string GUID { get; private set; }
        public string Alias { get; private set; }
        public string URL { get; private set; }
        public string Hash { get; private set; }
        public int ID { get; private set; }
        public int Version { get; private set; }
        public uint CRC { get; private set; }

        public static PayloadDescription CreateFromDataTree(IDictionary<string, object> dataTree)
        {
            // Logs the whole incoming tree as JSON to the Unity console on every call.
            Debug.Log(Json.Serialize(dataTree));

            string guid;
            int id;
            string url;
            string hash;
            string alias;
            long crc;
            int version;

            // All seven keys must be present with the expected types; otherwise null is returned
            // and no partial description is made.
            if (Helpers.TryGetTypedValue<string>(dataTree, "guid", out guid) &&
                Helpers.TryGetTypedValue<int>(dataTree, "id", out id) &&
                Helpers.TryGetTypedValue<string>(dataTree, "url", out url) &&
                Helpers.TryGetTypedValue<string>(dataTree, "hash", out hash) &&
                Helpers.TryGetTypedValue<string>(dataTree, "alias", out alias) &&
                Helpers.TryGetTypedValue<long>(dataTree, "crc", out crc) &&
                Helpers.TryGetTypedValue<int>(dataTree, "version", out version))
            {
                // The crc value is read as a long and cast to uint, so checksums above
                // int.MaxValue still fit.
                return new PayloadDescription()
                {
                    GUID = guid,
                    ID = id,
                    URL = url,
                    Hash = hash,
                    Alias = alias,
                    CRC = (uint)crc,
                    Version = version
                };
            }

            return null;
        }

        public Dictionary<string, object> ToDataTree()
        {
            return new Dictionary<string, object>()
            {
                {"guid", GUID},
                {"id", ID},
                {"url", URL},
                {"hash", Hash},
                {"alias", Alias},
                {"crc", CRC},
                {"version", Version}
            };
        }

        public override string ToString()
        {
            // CRC and Version are left out of this text.
            return string.Format("[PayloadDescription: GUID={0}, Alias={1}, URL={2}, Hash={3}, ID={4}]", GUID, Alias, URL, Hash, ID);
        }
    }
}
