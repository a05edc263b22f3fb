/*
 * A Fornitore with a list of shipping addresses that starts empty, plus an IsNuovo flag that JSON
 * skips and only this assembly can set.
 */
using System.Collections.ObjectModel;

namespace MelleZo.Models
{
    public class Cliente:Fornitore
    {
        public Cliente()
        {
            IndirizziSpedizione = new ObservableCollection<IndirizzoSpedizione>();
        }
        public ObservableCollection<IndirizzoSpedizione> IndirizziSpedizione { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public bool IsNuovo
        {
            get; internal set;
        }
    }
}
