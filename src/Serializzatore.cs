/*
 * Converts objects of T to and from UTF-8 JSON bytes with Newtonsoft.Json, optionally
 * GZip-compressed, and omits null properties. A caller must pass the same zip flag to both
 * directions. BinaryClone deep-copies through an uncompressed round trip.
 * DeserializzaListaParallel decodes stored PersistUnit blobs concurrently and stamps each unit's
 * metadata onto the resulting Item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace MelleZo
{
    public static class Serializzatore<T>
    {
        /// <summary>
        /// These shared settings are used for every write and for uncompressed reads. The GZip path
        /// builds its own serializer with the same null handling.
        /// </summary>
        static Newtonsoft.Json.JsonSerializerSettings setting = new Newtonsoft.Json.JsonSerializerSettings()
        {
            NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
        };
        public static T Deserializza(byte[] buffer, bool useZip = false)
        {
            T pagedItems = default(T);
            try
            {
                if (useZip)
                {
                    // This stream is closed when the GZipStream that wraps it is disposed.
                    MemoryStream strm = new MemoryStream(buffer);
                    using (GZipStream zip = new GZipStream(strm, CompressionMode.Decompress))
                    {
                        using (StreamReader sr = new StreamReader(zip))
                        {
                            using (Newtonsoft.Json.JsonReader reader = new Newtonsoft.Json.JsonTextReader(sr))
                            {
                                Newtonsoft.Json.JsonSerializer ser = new Newtonsoft.Json.JsonSerializer
                                {
                                    NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
                                };

                                pagedItems = ser.Deserialize<T>(reader);
                            }
                        }
                    }
                }
                else
                {
                    // The uncompressed path decodes the whole buffer to a string before parsing.
                    var str = System.Text.UTF8Encoding.UTF8.GetString(buffer);
                    pagedItems = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(str,setting);
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return pagedItems;
        }

        public static byte[] Serializza(T obj, bool zip = false)
        {
            var json = Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(obj, setting));
            if (!zip)
                return json;
            using (var strm = new MemoryStream())
            {
                // The GZipStream must be disposed before ToArray so its final compressed block and
                // trailer reach the memory stream; reading earlier would return truncated data.
                using (var gz = new GZipStream(strm, CompressionMode.Compress))
                    gz.Write(json, 0, json.Length);
                return strm.ToArray();
            }
        }

        public static T BinaryClone(T obj)
        {
            // A null input is returned as is. The copy holds only what JSON serializes, so members
            // the serializer skips come back with their default values.
            return obj == null ? obj : Deserializza(Serializza(obj));
        }

        public static List<U> DeserializzaListaParallel<U>(List<Persist.PersistUnit> units, bool zip) where U : Item
        {
            // Each worker writes only its own slot, so the output keeps the order of units despite
            // the parallel loop. Units with an empty blob or a null result leave a null slot,
            // which is dropped at the end. For example, three units whose middle blob is empty
            // yield the first and third items.
            var items = new U[units.Count];
            System.Threading.Tasks.Parallel.For(0, units.Count, i =>
            {
                var unit = units[i];
                if (unit.Blob == null || unit.Blob.Length == 0)
                    return;
                var item = Serializzatore<U>.Deserializza(unit.Blob, zip);
                if (item == null)
                    return;
                // The identity fields come from the stored unit and overwrite whatever the JSON
                // held.
                item.Id = unit.Uid.ToString();
                item.LastSaved = unit.LastMod;
                item.NumCode = unit.Id;
                item.Archivied = unit.UserNameLock;
                items[i] = item;
            });
            return new List<U>(System.Linq.Enumerable.Where(items, o => o != null));
        }
    }
}
