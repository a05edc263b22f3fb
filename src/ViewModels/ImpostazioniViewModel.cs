/*
 * Stores settings as JSON text keyed by Codice and reads them back as typed values. Reads look
 * only at the in-memory list. Writes go through the Add and Edit handlers of the base class, so a
 * new value becomes visible to GetImpostazione only once that handler has stored it and updated
 * Items.
 */
using MelleZo.Models;
using Newtonsoft.Json;
using System;
using System.Linq;
using Xamarin.Forms;

namespace MelleZo.ViewModels
{
    public class ImpostazioniViewModel : ItemsViewModel<Impostazione>
    {
        public ImpostazioniViewModel()
        {
            Title = "Impostazioni";
            SubscribeString = "Impostazione";
            DataStoreName = "UWP_Impostazioni";
        }

        public T GetImpostazione<T>(string key)
        {
            var imp = Items.FirstOrDefault(o => o.Codice == key);
            // A stored Valore is deserialized as T. A setting whose Valore is null is treated the
            // same as a missing one.
            if (imp?.Valore != null)
                return JsonConvert.DeserializeObject<T>(imp.Valore);
            // When nothing is stored, value types and strings give their default (0, false or
            // null). Any other type gives a fresh instance, which needs a parameterless
            // constructor.
            return typeof(T).IsValueType || typeof(T) == typeof(string) ? default(T) : Activator.CreateInstance<T>();
        }

        public void SalvaImpostazione(string key, object value)
        {
            var imp = Items.FirstOrDefault(o => o.Codice == key);
            // The key is not present yet, so a new setting is sent to the Add handler.
            if (imp == null)
                MessagingCenter.Send(new Impostazione { Codice = key, Valore = JsonConvert.SerializeObject(value) }, "Add" + SubscribeString);
            else
            {
                // The value is changed on a copy, so the listed setting changes only when the Edit
                // handler swaps it in.
                imp = Duplica(imp);
                imp.Valore = JsonConvert.SerializeObject(value);
                MessagingCenter.Send(imp, "Edit" + SubscribeString);
            }
        }
    }
}
