/*
 * An incoming document whose Causale sets its type and controls whether it keeps payments. Its
 * reference date depends on the shared DDTIngresso collection: a delivery note has one only after
 * a deferred invoice lists it. The text properties build list and detail labels from Fornitore,
 * Causale and the totals. The "Contabile" figures give signed amounts for accounting, with credit
 * notes counted as negative.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Xml.Serialization;

namespace MelleZo.Models.Documenti
{
    public class DocumentoIngresso : DocumentoBase
    {
        public DocumentoIngresso()
        {
        }

        CausaleDocumentoIngresso _causale;
        public CausaleDocumentoIngresso Causale
        {
            get => _causale;
            set
            {
                SetProperty(ref _causale, value);
                // Relies on enum order: any Causale declared before FatturaAcquisto drops its
                // payments.
                if (value < CausaleDocumentoIngresso.FatturaAcquisto)
                    Pagamenti = null;
                // Raised on every set, because Pagamenti may have been cleared above even when the
                // value itself did not change.
                OnPropertyChanged("Pagamenti");
            }
        }

        [JsonIgnore]
        public override DateTime? DataRiferimento
        {
            get
            {
                if (Causale == CausaleDocumentoIngresso.DDTAcquisto)
                {
                    // Looks through the items filtered under the FatturaDifferitaAcquisto index
                    // for one whose Riferiti holds this Id. A delivery note with no such match has
                    // no reference date yet.
                    var ddt = AppManager.DDTIngresso.ItemsFiltered[(int)CausaleDocumentoIngresso.FatturaDifferitaAcquisto].FirstOrDefault(o => o.Riferiti.Contains(Id));
                    if (ddt == null)
                        return null;
                }
                return Data;
            }
        }

        /// <summary>
        /// Only passes through to the base calculation; the same goes for GetIVA below.
        /// </summary>
        protected override decimal GetImponibile()
        {
            return base.GetImponibile();
        }
        protected override decimal GetIVA()
        {
            return base.GetIVA();
        }

        [JsonIgnore]
        public override string Text { get => $"{Fornitore.Text}"; set { } }

        /// <summary>
        /// The setter keeps no value and only raises a change notification, so bound views re-read
        /// the computed text.
        /// </summary>
        [JsonIgnore]
        public override string Description { get => $"{Causale.ToString().SplitCamelCase()} n° {NumeroDocumento} del {Data:d}\rImponibile: {Imponibile:c}"; set { OnPropertyChanged("Description"); } }

        [JsonIgnore]
        public override string RiferimentoString => $"{Causale.ToString().SplitCamelCase()} n° {NumeroDocumento} del {Data:d}";

        [JsonIgnore]
        public string Titolo1 => Fornitore.Text;

        [JsonIgnore]
        public string Descrizione1 => Description;

        public string Descrizione2 => $"{Causale.ToString().SplitCamelCase()} n° {NumeroDocumento} del {Data:d}\rTotale: {Totale:c}";


        [JsonIgnore]
        public string Costo1 => $"Totale {Totale:c}";
        [JsonIgnore]
        public string ASaldare => $"Da Saldare {((DocumentoBase)this).ASaldare():c}";

        public bool LottiInterni { get; set; }

        /// <summary>
        /// Credit notes flip the sign, so an Imponibile of 100 counts as -100. Every other Causale
        /// keeps the amount as it is. The three properties below follow the same rule.
        /// </summary>
        [JsonIgnore]
        public decimal ImponibileContabile => Causale == CausaleDocumentoIngresso.NotaCreditoAcquisto ? -Imponibile : Imponibile;
        [JsonIgnore]
        public decimal IVAContabile => Causale == CausaleDocumentoIngresso.NotaCreditoAcquisto ? -IVA : IVA;
        [JsonIgnore]
        public decimal CauzioneContabile => Causale == CausaleDocumentoIngresso.NotaCreditoAcquisto ? -Cauzione : Cauzione;
        [JsonIgnore]
        public decimal TotaleContabile => Causale == CausaleDocumentoIngresso.NotaCreditoAcquisto ? -Totale : Totale;
    }
}
