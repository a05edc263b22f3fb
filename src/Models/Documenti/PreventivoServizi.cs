/*
 * Holds a service quote for a client, with planned payments, free-text conditions, validity in
 * days, state, a reminder and a calendar flag. Text, Description and Titolo1 are computed for
 * display and are left out of JSON.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using MelleZo.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MelleZo.Models.Documenti
{
    public class PreventivoServizi : DocumentoBase
    {
        public PreventivoServizi()
        {
            PagamentiPrevisti = new ObservableCollection<VocePagamento>();
            Condizioni = new List<string>();
        }
        public Fornitore Cliente { get; set; }
        public ObservableCollection<VocePagamento> PagamentiPrevisti { get; set; }
        public List<string> Condizioni { get; set; }
        public int GiorniValidi { get; set; }
        [JsonIgnore]
        public override string Text
        {
            get
            {
                // Requires Cliente to be set, and uses Nome while Titolo1 uses Cliente.Text.
                return Cliente.Nome;
            }
        }
        [JsonIgnore]
        public override string Description
        {
            get
            {
                // Uses the integer Numero rather than a NumeroDocumento string.
                return string.Format("Preventivo n. {0} del {1:d}", Numero, Data);
            }
        }
        [JsonIgnore]
        public string Titolo1
        {
            get
            {
                // The same label rule as DocumentoUscita.Titolo1: the client text, followed by the
                // SegnalatoDa name in parentheses when one is set.
                return SegnalatoDa == null ? Cliente.Text : Cliente.Text + " (" + SegnalatoDa.Nome + ")";
            }
        }
        public Stato Stato { get; set; }
        public string Promemoria { get; set; }
        public bool InCalendario { get; set; }
    }
}
