/*
 * Implements a persistence adapter over HTTP. Each IAdapter operation becomes a GET or POST to a
 * route under the base address set by Init. GetResultAsync and PostAsync send the request, read
 * the whole response body, and turn it into a RestResult. Callers either return that RestResult as
 * it is or pass its Result field to Serializzatore to rebuild PersistUnit objects. All calls share
 * the single HttpClient in _http, so Init must run before any other member, including Dispose.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace MelleZo.Persist
{
    public class RestAdapter : IAdapter
    {
        /// <summary>
        /// Sends a GET for a path relative to BaseAddress and returns the body deserialized as
        /// RestResult. A JSON body of null gives a null result, which callers then dereference.
        /// </summary>
        async private Task<RestResult> GetResultAsync(string resource)
        {
            RestResult result = null;

            try
            {
                using (HttpResponseMessage response = await _http.GetAsync(resource))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        using (Stream stream = await response.Content.ReadAsStreamAsync())
                        {
                            using (MemoryStream memstream = new MemoryStream())
                            {
                                // The body is buffered fully and decoded as UTF-8 whatever charset
                                // the response declares, so non-UTF-8 bodies can come out garbled
                                // before JSON parsing.
                                await stream.CopyToAsync(memstream);
                                var tempJson = System.Text.Encoding.UTF8.GetString(memstream.ToArray());
                                result = JsonConvert.DeserializeObject<RestResult>(tempJson);
                            }
                        }
                    }
                    else
                    {
                        // Any non-2xx status becomes a plain Exception that carries only the
                        // reason phrase; the response body is not read.
                        throw new Exception(response.ReasonPhrase);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return result;
        }

        /// <summary>
        /// Same flow as GetResultAsync but as a POST. The caller builds the content and sets its
        /// content type.
        /// </summary>
        async private Task<RestResult> PostAsync(string resource, HttpContent content)
        {
            RestResult result = null;

            try
            {
                using (HttpResponseMessage response = await _http.PostAsync(resource, content))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        using (Stream stream = await response.Content.ReadAsStreamAsync())
                        {
                            using (MemoryStream memstream = new MemoryStream())
                            {
                                await stream.CopyToAsync(memstream);
                                var tempJson = System.Text.Encoding.UTF8.GetString(memstream.ToArray());
                                result = JsonConvert.DeserializeObject<RestResult>(tempJson);
                            }
                        }
                    }
                    else
                    {
                        throw new Exception(response.ReasonPhrase);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return result;
        }

        /// <summary>
        /// Returns the text between the first &lt;TITLE&gt; and &lt;/TITLE&gt; tags, matched
        /// case-insensitively. For "&lt;html&gt;&lt;title&gt;Bad&lt;/title&gt;", start is 6 and
        /// stop is 16, so Substring(13, 3) gives "Server response: Bad". If either tag is absent,
        /// IndexOf returns -1 and Substring throws ArgumentOutOfRangeException.
        /// </summary>
        private string ExtractError(string bb)
        {
            // Effettuo un'ulteriore trattamento sulla stringa di risposta in caso di errore (per mantenerla più breve)
            int start, stop;

            start = bb.IndexOf("<TITLE>", StringComparison.OrdinalIgnoreCase);
            stop = bb.IndexOf("</TITLE>", StringComparison.OrdinalIgnoreCase);
            return "Server response: " + bb.Substring(start + 7, stop - start - 7);
        }

        /// <summary>
        /// Stays null until Init runs. Every request method and Dispose dereference it without
        /// checking.
        /// </summary>
        protected HttpClient _http = null;

        /// <summary>
        /// connection_string must be an absolute URI, otherwise the Uri constructor throws
        /// UriFormatException. The handler allows up to 60 concurrent connections per server, and
        /// the timeout is ten minutes.
        /// </summary>
        public void Init(string connection_string)
        {
            HttpClientHandler handler = new HttpClientHandler
            {
                Credentials = new NetworkCredential("<USERNAME>", "<PASSWORD>"),

                MaxConnectionsPerServer = 60
            };

            _http = new HttpClient(handler);

            // Prelevo l'indirizzo di accesso
            Uri address = new Uri(connection_string);

            // Non uso i timeout in modo automatico
            _http.Timeout = new TimeSpan(0, 10, 0);
            _http.BaseAddress = address;
        }

        #region Membri di IAdapter

        /// <summary>
        /// Disposing the HttpClient also disposes the handler created in Init, because it was
        /// passed without disposeHandler set to false.
        /// </summary>
        public void Dispose()
        {
            _http.Dispose();
        }

        async public Task<object>
            ExecuteScalarAsync(string command_string)
        {
            object o = null;

            try
            {
                // JsonConvert escapes the command as a JSON string, so a command of a"b becomes
                // {"command_string":"a\"b"}.
                string json = "{\"command_string\":" + JsonConvert.SerializeObject(command_string) + "}";
                HttpContent content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
                RestResult scalarresult = await PostAsync("EXECUTES", content);
                // The whole RestResult is returned boxed as object; its Result field is not
                // extracted.
                o = scalarresult;
            }
            catch (Exception e)
            { throw e; }

            return o;
        }

        async public Task
            ExecuteAsync(string command_string)
        {
            try
            {
                // StringContent without an encoding or media type sends the raw command as UTF-8
                // text/plain, not wrapped in JSON as ExecuteScalarAsync does.
                HttpContent content = new StringContent(command_string);
                // The response is discarded, so the caller only learns of failure through a thrown
                // exception.
                RestResult response = await PostAsync("EXECUTE", content);
            }
            catch (Exception e)
            { throw e; }
        }

        async public Task<List<PersistUnit>>
            ReadListAsync(PersistUnit pu, Hashtable fieldsvalue)
        {
            List<PersistUnit> l = null;
            try
            {
                // Serializzo i campi richiesti
                var postparam = new RestfulResult();
                // The serializer's bytes are decoded as UTF-8 and placed in Messaggio, which is
                // then nested inside a JSON object under the key "fields".
                postparam.Messaggio = System.Text.Encoding.UTF8.GetString(Serializzatore<Hashtable>.Serializza(fieldsvalue));

                string json = "{\"fields\":" + JsonConvert.SerializeObject(postparam) + "}";
               
                HttpContent content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");

                // Lancio la query
                var response = await PostAsync(string.Format("READ/FIELDS/NAME/{0}", pu.Name), content);
                // Result is expected to hold a serialized PersistUnit array, which is copied into
                // a new list. A null response or Result makes this step throw.
                RestResult data = response;

                // Deserializzo il risultato
                l = new List<PersistUnit>(Serializzatore<PersistUnit[]>.Deserializza(data.Result));
            }
            catch (Exception e)
            { throw e; }
            return l;
        }

        async public Task<object>
            ExecuteSpecialAsync(string command_string, PersistUnit pu)
        {
            object restreturn = null;

            try
            {
                // Serializzo il risultato
                var postparam = new RestfulResult();
                // The unit is serialized the same way as in SaveAsync but sent under the key
                // "oggetto".
                postparam.Messaggio = System.Text.Encoding.UTF8.GetString(Serializzatore<PersistUnit>.Serializza(pu));

                string json = "{\"oggetto\":" + JsonConvert.SerializeObject(postparam) + "}";

                HttpContent content = new StringContent(json , System.Text.Encoding.UTF8, "application/json");

                // Lancio la query
                var response = await PostAsync(string.Format("SPECIAL/{0}", command_string ), content);
                // command_string goes into the URL path through string.Format without escaping,
                // and the RestResult is returned boxed, not deserialized.
                RestResult result   = response;

                restreturn = result;
            }
            catch (Exception e)
            { throw e; }
            return restreturn;
        }

        /// <summary>
        /// Only pu.Name and pu.Uid are used, to build a GET route. The Guid is formatted in its
        /// default hyphenated form.
        /// </summary>
        async public Task<PersistUnit>
            ReadAsync(PersistUnit pu)
        {
            PersistUnit recuperato = null;

            try
            {
                // Lancio la query
                var response = await GetResultAsync(string.Format("READ/NAME/{0}/GUID/{1}", pu.Name, pu.Uid ));
                // Result is deserialized into a single PersistUnit.
                RestResult data = response;

                // Deserializzo il risultato
                recuperato = Serializzatore<PersistUnit>.Deserializza(data.Result);
            }
            catch (Exception e)
            { throw e; }

            return recuperato;
        }

        /// <summary>
        /// Same route and decoding as ReadAsync(PersistUnit), built from the name and Guid
        /// directly.
        /// </summary>
        async public Task<PersistUnit>
            ReadAsync(Guid uid, string name)
        {
            PersistUnit recuperato = null;

            try
            {
                // Lancio la query
                var response = await GetResultAsync(string.Format("READ/NAME/{0}/GUID/{1}", name, uid));
                RestResult data = response;

                // Deserializzo il risultato
                recuperato = Serializzatore<PersistUnit>.Deserializza(data.Result);
            }
            catch (Exception e)
            { throw e; }

            return recuperato;
        }

        /// <summary>
        /// Reads every unit for pu.Name by GET, with no filter in the request.
        /// </summary>
        async public Task<List<PersistUnit>>
            ReadListAsync(PersistUnit pu)
        {
            List<PersistUnit> l = null;
            try
            {
                // Lancio la query
                var response = await GetResultAsync(string.Format("READ/NAME/{0}", pu.Name));
                RestResult data = response;

                // Deserializzo il risultato
                l = new List<PersistUnit>(Serializzatore<PersistUnit[]>.Deserializza(data.Result));
            }
            catch (Exception e)
            { throw e; }
            return l;
        }

        async public Task<List<PersistUnit>>
            ReadListAsync(PersistUnit pu, string whereclausole)
        {
            List<PersistUnit> l = null;
            try
            {
                // Serializzo il filtro
                var postparam = new RestfulResult();
                // The where clause is passed through verbatim as Messaggio, and the JSON
                // serializer only escapes it.
                postparam.Messaggio = whereclausole;

                string json = "{\"filtro\":" + JsonConvert.SerializeObject(postparam) + "}";

                HttpContent content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");

                // Lancio la query
                var response = await PostAsync(string.Format("READ/WHERE/NAME/{0}", pu.Name), content);
                RestResult data = response;

                // Deserializzo il risultato
                l = new List<PersistUnit>(Serializzatore<PersistUnit[]>.Deserializza(data.Result));
            }
            catch (Exception e)
            { throw e; }

            // Returns a list built from the server's array, or the thrown exception propagates.
            return l;
        }

        /// <summary>
        /// Deletion is requested with a GET on the DELETE route, identified by pu.Name and pu.Uid.
        /// </summary>
        async public Task<string> DeleteAsync(PersistUnit pu)
        {
            string recuperato = null;

            try
            {
                // Lancio la query
                var response = await GetResultAsync(string.Format("DELETE/NAME/{0}/GUID/{1}", pu.Name, pu.Uid));
                RestResult data = response;
                // The returned text comes from DeleteResult.Messaggio, not from Result. A null
                // DeleteResult throws NullReferenceException.
                recuperato = data.DeleteResult.Messaggio;
            }
            catch (Exception e)
            { throw e; }
            return recuperato;
        }

        async public Task<PersistUnit>
            SaveAsync(PersistUnit pu)
        {
            PersistUnit recuperato = null;

            try
            {
                // Serializzo il risultato
                var postparam = new RestfulResult();
                // The unit is serialized, decoded from UTF-8 bytes, and sent under the key "pu".
                postparam.Messaggio = System.Text.Encoding.UTF8.GetString(Serializzatore<PersistUnit>.Serializza(pu));

                string json = "{\"pu\":" + JsonConvert.SerializeObject(postparam) + "}";

                HttpContent content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");

                // Lancio la query
                var response = await PostAsync("SAVE", content);
                // The saved unit is rebuilt from the server's Result, so any values the server
                // assigned come back to the caller.
                RestResult result = response;

                // Deserializzo il risultato
                recuperato = Serializzatore<PersistUnit>.Deserializza(result.Result);
            }
            catch (WebException e)
            { throw e; }
            // Only WebException is caught and rethrown here. Other exceptions, such as the one
            // PostAsync throws for a non-success status, propagate directly.
            return recuperato;
        }

        #endregion
    }
}
