/*
 * Models an outgoing document whose kind (for example DDT, deferred invoice or credit note) is
 * chosen by Causale. It rebuilds its packaging and lot lists either from its weighings
 * (AllineaConPesate) or by merging the DDTs listed in Riferiti (AllineaConDDT). Taxable amount,
 * VAT and deposit come from the base class's VAT breakdown, the discount and the returned
 * packaging. The accounting figures are negated for credit notes. Payment and settlement status
 * come from PagamentiPrevisti, an optional manual flag and the NonSaldata helper.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using MelleZo.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MelleZo.Models.Documenti
{
    public class DocumentoUscita : DocumentoBase 
    {
        /// <summary>
        /// Creates every collection up front, so Cauzione's sum and both alignment methods can
        /// enumerate them on a new instance without null checks.
        /// </summary>
        public DocumentoUscita()
        {
            _pesate = new ObservableCollection<Pesata>();
            _lottiord= new ObservableCollection<LottoOrdinato>();
            DatiSpedizione = new DatiSpedizione();
            ImballiResi = new ObservableCollection<ImballoUsato>();
            ListaProdotti = new List<BW.ProdottoBW>();
            PagamentiPrevisti = new ObservableCollection<VocePagamento>();
        }
        [JsonIgnore]
        public override DateTime? DataRiferimento
        {
            get
            {
                // A DDT gets a reference date only once some deferred invoice in
                // AppManager.DDTUscita lists this Id in its Riferiti; otherwise it returns null.
                // Every other causale returns Data directly.
                if (Causale == CausaleDocumentoUscita.DDT)
                {
                    // ItemsFiltered is indexed by the integer value of the FatturaDifferita
                    // causale.
                    DocumentoUscita w = AppManager.DDTUscita.ItemsFiltered[(int)CausaleDocumentoUscita.FatturaDifferita].FirstOrDefault(o=>o.Riferiti.Contains(Id));
                    if (w == null)
                        return null;
                }
                return Data;
            }
        }
        public ObservableCollection<VocePagamento> PagamentiPrevisti { get; set; }

        public List<BW.ProdottoBW> ListaProdotti { get; set; }
        public Fornitore Cliente { get; set; }
        public DatiSpedizione DatiSpedizione { get; set; }
        public CausaleDocumentoUscita Causale { get; set; }

        private ObservableCollection<ImballoUsato> _imbresi;
        public ObservableCollection<ImballoUsato> ImballiResi
        {
            get
            {
                return _imbresi;
            }
            set
            {
                _imbresi = value;
                OnPropertyChanged("ImballiResi");
            }
        }
        public override decimal Cauzione
        {
            get
            {
                // The deposit charged is the base deposit minus the deposits of the returned
                // packaging, passed through Tronca. The setter writes only the base value, so
                // reading it back gives the value less the returns.
                return (base.Cauzione - ImballiResi.Sum(o => o.Cauzione)).Tronca();
            }

            set
            {
                base.Cauzione = value;
            }
        }

        private ObservableCollection<Pesata> _pesate;
        public ObservableCollection<Pesata> Pesate
        {
            get
            {
                return _pesate;
            }
            set
            {
                _pesate = value;
                OnPropertyChanged("Lotti");
            }
        }

        private ObservableCollection<LottoOrdinato> _lottiord;
        public ObservableCollection<LottoOrdinato> LottiOrdinati
        {
            get
            {
                return _lottiord;
            }
            set
            {
                _lottiord = value;
            }
        }
        public string RiferimentiReso { get; set; }
        public string CausaReso { get; set; }
        public string Marca { get; set; }
        [JsonIgnore]
        public string Titolo1
        {
            get
            {
                // Requires Cliente to be set. When SegnalatoDa is present, its name is appended in
                // parentheses.
                return SegnalatoDa == null ? Cliente.Text : Cliente.Text +" (" +SegnalatoDa.Nome + ")";
            }
        }
        [JsonIgnore]
        public string Descrizione1
        {
            get
            {
                return Description;
            }
        }
        [JsonIgnore]
        public string Descrizione2
        {
            get
            {
                // Causale's enum name is split at capitals and shown with number and date, with a
                // carriage return before the total.
                return string.Format("{0} n° {1} del {2:d}\rTotale: {3:c}", Enum.GetName(typeof(CausaleDocumentoUscita), Causale).SplitCamelCase(), NumeroDocumento, Data, Totale);
            }
        }
        [JsonIgnore]
        public string Costo1
        {
            get
            {
                return string.Format("Totale {0:c}", Totale);
            }
        }
        [JsonIgnore]
        public string ASaldare
        {
            get
            {
                return string.Format("Da Saldare {0:c}", DocExtensions.ASaldare(this));
            }
        }
        protected override decimal GetImponibile()
        {
            // For service documents, every VAT line counts toward the taxable amount. Otherwise
            // only lines with a positive rate count. For example, with Sconto 10 and lines of 100
            // at 22% and 50 at 0%, a service gives 150 × 0.9 = 135, and other documents give 100 ×
            // 0.9 = 90.
            if (IsServizio)
                return this.GetDettaglioIVA().Sum(o => o.Imponibile) * (1 - Sconto / 100);
            else
                return this.GetDettaglioIVA().Where(o => o.Percentuale > 0).Sum(o => o.Imponibile) * (1 - Sconto / 100);
        }
        protected override decimal GetIVA()
        {
            // Clients whose RegimeFiscale enum value is above Ordinario are charged no VAT. For
            // the rest, the breakdown's VAT is scaled by the same discount factor as the taxable
            // amount.
            if (Cliente != null && Cliente.RegimeFiscale > RegimeFiscale.Ordinario)
                return 0;
            return this.GetDettaglioIVA().Sum(o => o.IVA) * (1 - Sconto / 100);
        }
        [JsonIgnore]
        public override string Text
        {
            get
            {
                return string.Format("{0}", Cliente.Text, Enum.GetName(typeof(CausaleDocumentoUscita), Causale).SplitCamelCase());
            }

            set
            {

            }
        }
        [JsonIgnore]
        public override string Description
        {
            get
            {
                // Shows Imponibile, while Descrizione2 shows Totale.
                return string.Format("{0} n° {1} del {2:d}\rImponibile: {3:c}", Enum.GetName(typeof(CausaleDocumentoUscita), Causale).SplitCamelCase(), NumeroDocumento, Data, Imponibile);
            }

            set
            {

            }
        }
        [JsonIgnore]
        public override string RiferimentoString
        {
            get
            {
                return string.Format("{0} n° {1} del {2:d}", Enum.GetName(typeof(CausaleDocumentoUscita), Causale).SplitCamelCase(), NumeroDocumento, Data);
            }
        }

        /// <summary>
        /// Rebuilds Imballi and LottiOrdinati from Pesate, so any earlier contents are discarded.
        /// Each weighing adds one package of its own packaging type, and each of its lots adds that
        /// lot's NumeroColli for the lot's packaging type. For example, two weighings on packaging
        /// "CP10", each with one lot of 3 packages on "CP10", give 1+3+1+3 = 8 packages in one row.
        /// </summary>
        internal void AllineaConPesate()
        {
            Imballi.Clear();
            LottiOrdinati.Clear();
            string[] imballicart = { "CP", "CL", "B" };
            foreach (var p in Pesate)
            {
                // Weighings flagged IsCLD are counted only when AppManager.InCLoud is true.
                if (p.IsCLD && !AppManager.InCLoud)
                    continue;
                Imballo i = AppManager.Imballi.GetItem(p.IdImballo);
                if (i != null)
                {
                    var ii = Imballi.FirstOrDefault(o => o.IdImballo == i.Id);
                    if (ii!=null)
                        ii.NumeroColli ++;
                    else
                    {
                        // Codes containing "CP" or "CL", or starting with "B", become
                        // ResoConCauzione, and all other codes become ResoSenzaCauzione. Only the
                        // first weighing or lot of a packaging type decides the row's causale.
                        if (i.Codice.Contains(imballicart[0]) || i.Codice.Contains(imballicart[1]) || i.Codice.Substring(0, 1) == imballicart[2])
                            Imballi.Add(new ImballoUsato() { Imballo = i, NumeroColli = 1, Prezzo = i.Prezzo, CauzioneUnitaria = i.Cauzione, Causale = CausaleImballaggio.ResoConCauzione });
                        else
                            Imballi.Add(new ImballoUsato() { Imballo = i, NumeroColli = 1, Prezzo = i.Prezzo, CauzioneUnitaria = i.Cauzione, Causale = CausaleImballaggio.ResoSenzaCauzione });
                    }
                }
                foreach (var l in p.Lotti)
                {
                    // Lots are cloned, so later edits here do not alter the weighing's own lots.
                    LottiOrdinati.Add(l.BinaryClone());
                    Imballo im = AppManager.Imballi.GetItem(l.Lotto.IdImballo);
                    if (im != null)
                    {
                        var ii = Imballi.FirstOrDefault(o => o.IdImballo == im.Id);
                        if (ii != null)
                            ii.NumeroColli += l.NumeroColli;
                        else
                        {
                            if (im.Codice.Contains(imballicart[0]) || im.Codice.Contains(imballicart[1]) || im.Codice.Substring(0, 1) == imballicart[2])
                                Imballi.Add(new ImballoUsato() { Imballo = im, NumeroColli = l.NumeroColli, Prezzo = im.Prezzo, CauzioneUnitaria = im.Cauzione, Causale = CausaleImballaggio.ResoConCauzione });
                            else
                                Imballi.Add(new ImballoUsato() { Imballo = im, NumeroColli = l.NumeroColli, Prezzo = im.Prezzo, CauzioneUnitaria = im.Cauzione, Causale = CausaleImballaggio.ResoSenzaCauzione });
                        }
                    }
                }
            }
            if (DatiSpedizione != null)
            {
                // The shipping package count comes from the lots alone, so it excludes the one
                // package each weighing adds to Imballi; in the example above it is 6, not 8.
                DatiSpedizione.NumeroColli = LottiOrdinati.Sum(o => o.NumeroColli);
                DatiSpedizione.Porto = "Franco";
                DatiSpedizione.AspettoEsteriore = "Beni a vista";
            }
            // Returned packaging is filled only while the list is empty. The client's stock items
            // are added as the same instances, and their Causale is set to ResoConCauzione on
            // those shared objects.
            if(ImballiResi.Count==0 && Cliente != null)
            {
                var resi = AppManager.MagazzinoImballi.Items.Where(o => o.IdFornitore == Cliente.Id).ToList();
                foreach(var im in resi)
                {
                    im.Causale = CausaleImballaggio.ResoConCauzione;
                    ImballiResi.Add(im);
                }
            }
        }

        /// <summary>
        /// Empties weighings, lots and both packaging lists, then merges every DDT whose id is in
        /// Riferiti, skipping ids that DDTUscita cannot find. Lots are appended as the DDT's own
        /// instances, while packaging rows are cloned.
        /// </summary>
        internal void AllineaConDDT()
        {
            Pesate.Clear();
            LottiOrdinati.Clear();
            Imballi.Clear();
            ImballiResi.Clear();
            foreach (var d in Riferiti)
            {
                DocumentoUscita ddt = AppManager.DDTUscita.GetItem(d);
                if (ddt == null)
                    continue;
                foreach (var lotto in ddt.LottiOrdinati)
                    LottiOrdinati.Add(lotto);
                foreach (var im in ddt.Imballi)
                {
                    // Only the first row with the same code and IsReso is checked. Its package
                    // count is summed only if causale and unit deposit also match; otherwise a
                    // separate clone is added.
                    var ii = Imballi.FirstOrDefault(o => o.CodiceImballo == im.CodiceImballo && o.IsReso == im.IsReso);
                    if (ii != null && im.Causale==ii.Causale && ii.CauzioneUnitaria == im.CauzioneUnitaria)
                        ii.NumeroColli += im.NumeroColli;
                    else
                        Imballi.Add(im.BinaryClone());
                }
                foreach (var im in ddt.ImballiResi)
                {
                    var ii = ImballiResi.FirstOrDefault(o => o.CodiceImballo == im.CodiceImballo && o.IsReso == im.IsReso);
                    if (ii != null && im.Causale==ii.Causale && ii.CauzioneUnitaria == im.CauzioneUnitaria)
                        ii.NumeroColli += im.NumeroColli;
                    else if (im.GetType() == typeof(ImballoUsato))
                        ImballiResi.Add(((ImballoUsato)im).BinaryClone());
                    else if (im.GetType() == typeof(ImballoReso))
                        ImballiResi.Add(((ImballoReso)im).BinaryClone());
                }
            }
        }

 
        [JsonIgnore]
        public decimal ImponibileContabile
        {
            get
            {
                // Credit notes enter the accounts with the opposite sign, and this holds for all
                // four Contabile properties.
                if (Causale == CausaleDocumentoUscita.NotaCredito)
                    return -Imponibile;
                return Imponibile;
            }
        }
        [JsonIgnore]
        public decimal IVAContabile
        {
            get
            {
                if (Causale == CausaleDocumentoUscita.NotaCredito)
                    return -IVA;
                return IVA;
            }
        }
        [JsonIgnore]
        public decimal CauzioneContabile
        {
            get
            {
                if (Causale == CausaleDocumentoUscita.NotaCredito)
                    return -Cauzione;
                return Cauzione;
            }
        }
        [JsonIgnore]
        public decimal TotaleContabile
        {
            get
            {
                if (Causale == CausaleDocumentoUscita.NotaCredito)
                    return -Totale;
                return Totale;
            }
        }
        //Rate elencate nei pagamenti e quanto resta del totale
        [JsonIgnore]
        public decimal TotalePagamentiRealizzati => PagamentiPrevisti.Sum(o => o.Importo);
        /// <summary>
        /// Derived from the sum of PagamentiPrevisti, for example a Totale of 1000 with payments of
        /// 300 and 200 leaves 500.
        /// </summary>
        [JsonIgnore]
        public decimal TotalePagamentiNonRealizzati => Totale - TotalePagamentiRealizzati;

        //Costo dei lotti venduti e utile sull'imponibile
        [JsonIgnore]
        public decimal Costo => this.CostoLotti();
        [JsonIgnore]
        public decimal UtileLordo => Imponibile - Costo;

        //Saldato dai pagamenti registrati, o segnato tale appena incassato
        bool? _saldato;
        /// <summary>
        /// A value assigned here overrides the computed state until it is set again. While unset,
        /// the document counts as settled when NonSaldata returns false.
        /// </summary>
        [JsonIgnore]
        public bool IsSaldato { get => _saldato ?? !this.NonSaldata(); set => _saldato = value; }
        [JsonIgnore]
        public bool Pagato => IsSaldato;
    }
}
