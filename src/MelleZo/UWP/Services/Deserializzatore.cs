using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace MelleZo.Services
{
    class Deserializzatore<T>
    {
        static Newtonsoft.Json.JsonSerializerSettings setting = new Newtonsoft.Json.JsonSerializerSettings()
        {
            NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
        };
        public T Deserializza(byte[] buffer, bool useZip = false)
        {
            T pagedItems = default(T);
            try
            {
                if (useZip)
                {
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
    }
}
