/*
 * Models a document whose amounts come from its product lots, its packaging lines and its
 * services. When a Sostituto is attached, most amounts come from it instead. Imponibile, IVA,
 * Totale, Cauzione and TotaleImballi are recomputed from the shared collections _lotti, _imb and
 * Servizi on every read, so their setters only raise change notifications. The three Allinea
 * methods rebuild those collections. Two of them take lots and packaging from the arrivals in
 * _arrivi, and one rebuilds packaging from the lots already held. Arrivi or Lotti must be filled
 * before the matching Allinea call; totals read earlier reflect the previous contents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Newtonsoft.Json;
using MelleZo.Models;

namespace MelleZo.Models.Documenti
{
   public class DocumentoBase :Item
    {
        private bool _showq;
        private Fornitore _fornitore;
        private DateTime _datacreazione;
        private decimal _ritenuta;
        private decimal _rivalsa;
        private decimal _costiacc;
        /// <summary>
        /// Protected so derived document types can reach the arrivals directly. Replacing it
        /// through Arrivi does not rebuild lots or packaging; only the Allinea methods do that.
        /// </summary>
        protected ObservableCollection<Arrivo> _arrivi;
        private ObservableCollection<Lotto> _lotti;
        /// <summary>
        /// Packaging lines. Every Allinea method clears this and then regroups it so there is one
        /// entry per packaging id.
        /// </summary>
        private ObservableCollection<ImballoUsato> _imb;
        private decimal _sconto;

        public DocumentoBase()
        {
            // Every collection except ProdottiOrdinati is created here, so on a fresh instance the
            // sums over Lotti, Imballi and Servizi are zero rather than failing. ProdottiOrdinati
            // stays null until assigned.
            _arrivi = new ObservableCollection<Arrivo>();
            _imb = new ObservableCollection<ImballoUsato>();
            _lotti = new ObservableCollection<Lotto>();
            Servizi = new ObservableCollection<Servizio>();
            Riferiti = new List<string>();
            Nuovo = true;
        }

        public Ente SegnalatoDa { get; set; }

        /// <summary>
        /// Returns the instance itself so a binding can reach the whole document. JsonIgnore keeps
        /// Newtonsoft from serializing it and following it back into the same object.
        /// </summary>
        [JsonIgnore]
        public DocumentoBase Self => this;

        public DocSostituto Sostituto { get; set; }

        public bool Nuovo { get; set; }

        public bool ShowQuantita
        {
            get { return _showq; }
            set
            {
                _showq = value;
                OnPropertyChanged(nameof(ShowQuantita));
            }
        }

        public bool IsServizio { get; set; }

        public ObservableCollection<Servizio> Servizi { get; set; }

        [JsonIgnore]
        public bool Selected { get; set; }

        public List<string> Riferiti { get; set; }

        public Fornitore Fornitore { get => _fornitore; set => SetProperty(ref _fornitore, value); }

        public string Note { get; set; }

        public int Numero { get; set; }

        public string SuffissoNumero { get; set; }

        [JsonIgnore]
        public string NumeroBis => string.Format("{0} {1}", Numero, SuffissoNumero);

        /// <summary>
        /// Numero composto da numero (e eventuale suffisso) e anno del documento
        /// </summary>
        [JsonIgnore]
        public string NumeroDocumento => string.Format("{0}{1}/{2}", Numero, SuffissoNumero, Data.Year);

        public DateTime Data { get; set; }

        public DateTime DataCreazione
        {
            get
            {
                // A creation date before the cutoff year, including the unset default DateTime
                // (year 1), is replaced by the document date Data.
                if (_datacreazione.Year < 2018)
                    return Data;
                else
                    return _datacreazione;
            }
            set => _datacreazione = value;     
        }

        /// <summary>
        /// Indica che il documento è stato importato
        /// </summary>
        public bool IsImportata { get; set; }

        /// <summary>
        /// Ritenuta d'acconto da considerare nel totale del documento
        /// </summary>
        public decimal Ritenuta
        {
            get
            {
                // While a Sostituto is attached, its Ritenuta is returned. The setter still stores
                // the local value and notifies Totale, but that value is ignored until Sostituto
                // is cleared.
                if (Sostituto != null)
                    return Sostituto.Ritenuta;
                else return _ritenuta;
            }
            set
            {
                _ritenuta = value;
                // Only Totale is notified because the withholding enters GetTotale alone.
                OnPropertyChanged(nameof(Totale));
            }
        }

        /// <summary>
        /// Rivalsa INPS da aggiungere all'imponibile per le fatture emesse
        /// e da considerare nella sommatoria per le fatture ricevute.
        /// </summary>
        public decimal Rivalsa
        {
            get
            {
                return _rivalsa;
            }
            set
            {
                _rivalsa = value;
                // Rivalsa is also added in GetImponibile and scales GetIVA, yet only Totale is
                // notified here.
                OnPropertyChanged(nameof(Totale));
            }
        }

        /// <summary>
        /// Prodotti ordinati
        /// </summary>
        public List<Prodotto> ProdottiOrdinati { get; set; }


        /// <summary>
        /// Taxable amount. If a Sostituto is attached, it is taken from there. Service documents
        /// use only the discounted services plus Rivalsa. Otherwise it is the discounted lots plus
        /// packaging plus services plus Rivalsa.
        /// </summary>
        protected virtual decimal GetImponibile()
        {
            if (Sostituto != null)
                return Sostituto.Imponibile;
            else
                if (IsServizio)
                return Servizi.Sum(o => o.Imponibile) * (1 - Sconto / 100) + Rivalsa;

            // Sconto is a percentage applied to lots only; packaging and services are added
            // undiscounted. Example: lots 1000 with Sconto 10 gives 900; adding packaging 50,
            // services 20 and Rivalsa 40 gives 1010.
            decimal som1 = Lotti.Sum(o => o.Imponibile) * (1 - Sconto / 100);
            decimal som2 = _imb.Sum(o => o.Imponibile);
            decimal som3 = Servizi.Sum(o => o.Imponibile);
            return som1 + som2 + som3 + Rivalsa;
        }

        protected virtual decimal GetIVA()
        {
            if (Sostituto != null)
                return Sostituto.IVA;
            else
            if (Fornitore is Fornitore && Fornitore.RegimeFiscale > 0)
                return decimal.Zero;
            else
                if (IsServizio)
                return Servizi.Sum(o => o.IVA) * (1 - Sconto / 100);

            decimal som1 = Lotti.Sum(o => o.IVA) * (1 - Sconto / 100);
            decimal som2 = _imb.Sum(o => o.IVA);
            decimal som3 = Servizi.Sum(o => o.IVA);

            decimal somma = som1 + som2 + som3;
            // Subtracting Rivalsa gives back the base without it. The guard on imponibile > 0
            // prevents a division by zero when there are no lines.
            decimal imponibile = GetImponibile() - Rivalsa;
            if (Rivalsa > decimal.Zero && imponibile > decimal.Zero)
            {
                // L'imposta va calcolata su imponibile comprensivo di rivalsa.
                decimal ri2 = (somma / imponibile) * Rivalsa;
                return somma + ri2;
            }
            else
                return somma;
        }

        protected virtual decimal GetTotale()
        {
            // With a Sostituto, the total is its own total net of its withholding. Local
            // CostiAccessori and Cauzione are not involved.
            if (Sostituto != null)
                return Sostituto.Totale - Sostituto.Ritenuta;
            else
                if (IsServizio)
                return Imponibile + IVA + CostiAccessori - Ritenuta;
            else
                return GetImponibile() + GetIVA() + Cauzione + CostiAccessori - Ritenuta;
        }

        /// <summary>
        /// Modalità di pagamento concordate con il cliente
        /// </summary>
        public TerminiPagamento Pagamenti { get; set; }

        /// <summary>
        /// Totale degli imballi movimentati nel documento
        /// (imponibile, cauzione e IVA).
        /// </summary>
        [JsonIgnore]
        public decimal TotaleImballi
        {
            get
            {
                // Always sums the local packaging lines, even when a Sostituto is attached.
                // Cauzione, by contrast, switches to the substitute.
                decimal som1 = _imb.Sum(o => o.Imponibile);
                decimal som2 = _imb.Sum(o => o.Cauzione);
                decimal som3 = _imb.Sum(o => o.IVA);
                return som1 + som2 + som3;
            }
            set
            {
                // The assigned value is discarded; assigning anything only makes bound views
                // reread the computed total.
                OnPropertyChanged(nameof(TotaleImballi));
            }
        }

        /// <summary>
        /// È il totale delle cauzioni degli imballi movimentati (Imballi)
        /// </summary>
        [JsonIgnore]
        public virtual decimal Cauzione
        {
            get
            {
                // With no Sostituto, the deposit is the sum of each packaging line's Cauzione,
                // which is also added into GetTotale.
                if (Sostituto != null)
                    return Sostituto.Cauzione;
                else
                    return _imb.Sum(o => o.Cauzione);
            }
            set
            {
                OnPropertyChanged(nameof(Cauzione));
            }
        }

        /// <summary>
        /// Importo totale dei costi accessori o spese di trasporto.
        /// </summary>
        public virtual decimal CostiAccessori
        {
            get
            {
                if (Sostituto != null)
                    return Sostituto.CostiAccessori;
                else
                return _costiacc;
            }
            set
            {
                // SetProperty raises the notification for CostiAccessori itself. Totale is raised
                // separately because it depends on this amount.
                SetProperty(ref _costiacc, value);
                OnPropertyChanged(nameof(Totale));
            }
        }

        [JsonIgnore]
        public decimal Imponibile
        {
            get
            {
                // Recomputed on every read through the virtual GetImponibile, so any override in a
                // derived type is used.
                return GetImponibile();
            }
            set
            {
                OnPropertyChanged(nameof(Imponibile));
            }
        }

        /// <summary>
        /// Discards current lots and packaging, then walks every arrival. For each arrival it
        /// counts the arrival's own packaging and copies each lot with its packaging. Packaging is
        /// merged by id, so repeated packaging only increases NumeroColli.
        /// </summary>
        public void AllineaConArrivi()
        {
            _lotti.Clear();
            _imb.Clear();
            var arrivi = _arrivi;
            // Decides the return type of a new packaging line. A code containing "CP" or "CL", or
            // starting with "B", gives ResoConCauzione; any other code gives ResoSenzaCauzione.
            // Example: "BX" and "XCL" are returned with deposit, "XY" without.
            var cpcl = new string[] { "CP", "CL", "B" };
            foreach (Arrivo arr in arrivi)
            {
                // questo arrivo ha un imballo collegato?
                var imbo = AppManager.Imballi.GetItem(arr.IdImballo);
                // The arrival's own packaging counts one colli per arrival. An id with no catalog
                // match is skipped.
                if (imbo != null)
                {
                    // è già nell'elenco dei documenti resi?
                    var im1 = _imb.FirstOrDefault(o => o.IdImballo == imbo.Id);
                    // Matching is done on IdImballo against the catalog item's Id. The first
                    // occurrence fixes the Causale, price and deposit; later ones only add colli.
                    if (im1 != null)
                        im1.NumeroColli++;
                    else
                    {
                        if (imbo.Codice.Contains(cpcl[0]) || imbo.Codice.Contains(cpcl[1]) ||
                            imbo.Codice.Substring(0,1) == cpcl[2])
                            _imb.Add(new ImballoUsato()
                            {
                                Imballo = imbo,
                                NumeroColli = 1,
                                Prezzo = imbo.Prezzo,
                                CauzioneUnitaria = imbo.Cauzione,
                                Causale = CausaleImballaggio.ResoConCauzione
                            });
                        else
                            _imb.Add(new ImballoUsato()
                            {
                                Imballo = imbo,
                                NumeroColli = 1,
                                Prezzo = imbo.Prezzo,
                                CauzioneUnitaria = imbo.Cauzione,
                                Causale = CausaleImballaggio.ResoSenzaCauzione
                            });
                    }
                }

                // allinea i lotti nel documento a quelli negli arrivi
                foreach (Lotto lot in arr.Lotti)
                {
                    // Each lot is added as the object returned by AppManager.Lotti.Duplica. Its
                    // packaging then adds lot.Colli to the line for that id.
                    _lotti.Add(AppManager.Lotti.Duplica(lot));

                    // aggiungi l'imballo del lotto all'elenco dei resi
                    var imbolot = AppManager.Imballi.GetItem(lot.IdImballo);
                    if (imbolot != null)
                    {
                        var im2 = _imb.FirstOrDefault(o => o.IdImballo == imbolot.Id);
                        // Example: one arrival with packaging P plus two lots on P with Colli 3
                        // and 5 gives a single P line with 1 + 3 + 5 = 9 colli.
                        if (im2 != null)
                            im2.NumeroColli += lot.Colli;
                        else
                        {
                            if (imbolot.Codice.Contains(cpcl[0]) || imbolot.Codice.Contains(cpcl[1]) ||
                                imbolot.Codice.Substring(0, 1) == cpcl[2])
                                _imb.Add(new ImballoUsato()
                                {
                                    Imballo = imbolot,
                                    NumeroColli = lot.Colli,
                                    Prezzo = imbolot.Prezzo,
                                    CauzioneUnitaria = imbolot.Cauzione,
                                    Causale = CausaleImballaggio.ResoConCauzione
                                });
                            else
                                _imb.Add(new ImballoUsato()
                                {
                                    Imballo = imbolot,
                                    NumeroColli =  lot.Colli,
                                    Prezzo = imbolot.Prezzo,
                                    CauzioneUnitaria = imbolot.Cauzione,
                                    Causale = CausaleImballaggio.ResoSenzaCauzione
                                });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same steps as AllineaConArrivi, but the lots are taken from each arrival's LottiResi
        /// instead of its Lotti.
        /// </summary>
        public void AllineaConResi()
        {
            _lotti.Clear();
            _imb.Clear();
            var arrivi = _arrivi;
            var cpcl = new string[] { "CP", "CL", "B" };
            foreach (Arrivo arr in arrivi)
            {
                // questo arrivo ha un imballo collegato?
                var imbo = AppManager.Imballi.GetItem(arr.IdImballo);
                if (imbo != null)
                {
                    // è già nell'elenco dei documenti resi?
                    var im1 = _imb.FirstOrDefault(o => o.IdImballo == imbo.Id);
                    if (im1 != null)
                        im1.NumeroColli++;
                    else
                    {
                        if (imbo.Codice.Contains(cpcl[0]) || imbo.Codice.Contains(cpcl[1]) ||
                            imbo.Codice.Substring(0, 1) == cpcl[2])
                            _imb.Add(new ImballoUsato()
                            {
                                Imballo = imbo,
                                NumeroColli = 1,
                                Prezzo = imbo.Prezzo,
                                CauzioneUnitaria = imbo.Cauzione,
                                Causale = CausaleImballaggio.ResoConCauzione
                            });
                        else
                            _imb.Add(new ImballoUsato()
                            {
                                Imballo = imbo,
                                NumeroColli = 1,
                                Prezzo = imbo.Prezzo,
                                CauzioneUnitaria = imbo.Cauzione,
                                Causale = CausaleImballaggio.ResoSenzaCauzione
                            });
                    }
                }

                // allinea i lotti nel documento a quelli resi negli arrivi
                foreach (Lotto lot in arr.LottiResi)
                {
                    // Only returned lots enter the document here.
                    _lotti.Add(AppManager.Lotti.Duplica(lot));

                    // aggiungi l'imballo del lotto all'elenco dei resi
                    var imbolot = AppManager.Imballi.GetItem(lot.IdImballo);
                    if (imbolot != null)
                    {
                        var im2 = _imb.FirstOrDefault(o => o.IdImballo == imbolot.Id);
                        if (im2 != null)
                            im2.NumeroColli += lot.Colli;
                        else
                        {
                            if (imbolot.Codice.Contains(cpcl[0]) || imbolot.Codice.Contains(cpcl[1]) ||
                                imbolot.Codice.Substring(0, 1) == cpcl[2])

                                _imb.Add(new ImballoUsato()
                                {
                                    Imballo = imbolot,
                                    NumeroColli = lot.Colli,
                                    Prezzo = imbolot.Prezzo,
                                    CauzioneUnitaria = imbolot.Cauzione,
                                    Causale = CausaleImballaggio.ResoConCauzione
                                });
                            else

                                _imb.Add(new ImballoUsato()
                                {
                                    Imballo = imbolot,
                                    NumeroColli = lot.Colli,
                                    Prezzo = imbolot.Prezzo,
                                    CauzioneUnitaria = imbolot.Cauzione,
                                    Causale = CausaleImballaggio.ResoSenzaCauzione
                                });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps Lotti as they are and rebuilds only the packaging lines from them. Arrivals and
        /// their own packaging are ignored.
        /// </summary>
        public void AllineaConLottiInterni()
        {
            _imb.Clear();
            var cpcl = new string[] { "CP", "CL", "B" };
            foreach (Lotto lot in Lotti)
            {
                var imbolot = AppManager.Imballi.GetItem(lot.IdImballo);
                if (imbolot != null)
                {
                    var im2 = _imb.FirstOrDefault(o => o.IdImballo == imbolot.Id);
                    if (im2 != null)
                        im2.NumeroColli += lot.Colli;
                    else
                    {
                        if (imbolot.Codice.Contains(cpcl[0]) || imbolot.Codice.Contains(cpcl[1]) ||
                            imbolot.Codice.Substring(0, 1) == cpcl[2])
                            _imb.Add(new ImballoUsato()
                            {
                                Imballo = imbolot,
                                NumeroColli = lot.Colli,
                                Prezzo = imbolot.Prezzo,
                                CauzioneUnitaria = imbolot.Cauzione,
                                Causale = CausaleImballaggio.ResoConCauzione
                            });
                        else
                            _imb.Add(new ImballoUsato()
                            {
                                Imballo = imbolot,
                                NumeroColli = lot.Colli,
                                Prezzo = imbolot.Prezzo,
                                CauzioneUnitaria = imbolot.Cauzione,
                                Causale = CausaleImballaggio.ResoSenzaCauzione
                            });
                    }
                }
            }
        }

        /// <summary>
        /// Riporta gli arrivi nel documento
        /// </summary>
        public ObservableCollection<Arrivo> Arrivi
        {
            get
            {
                return _arrivi;
            }
            set
            {
                // No notification is raised and lots are not realigned; an Allinea method must be
                // called afterwards.
                _arrivi = value;
            }
        }

        /// <summary>
        /// Lotti di prodotto nel documento
        /// </summary>
        public ObservableCollection<Lotto> Lotti
        {
            get
            {
                return _lotti;
            }
            set
            {
                // Replacing the lots raises no notification and leaves packaging untouched.
                // AllineaConLottiInterni regroups packaging from the new lots.
                _lotti = value;
            }
        }

        /// <summary>
        /// Imballi movimentati nel documento
        /// </summary>
        public ObservableCollection<ImballoUsato> Imballi
        {
            get
            {
                return _imb;
            }
            set
            {
                // Unlike Lotti and Arrivi, replacing the packaging collection notifies bindings.
                _imb = value;
                OnPropertyChanged(nameof(Imballi));
            }
        }

        /// <summary>
        /// Importo totale dell'imposta (IVA) dovuta nel documento.
        /// </summary>
        [JsonIgnore]
        public decimal IVA
        {
            get
            {
                // Recomputed on every read through the virtual GetIVA.
                return GetIVA();
            }
            set
            {
                OnPropertyChanged(nameof(IVA));
            }
        }

        [JsonIgnore]
        public decimal Totale
        {
            get
            {
                return GetTotale();
            }
            set
            {
                // The value is ignored; assigning anything only refreshes bindings to the computed
                // total.
                OnPropertyChanged(nameof(Totale));
            }
        }

        /// <summary>
        /// Indica se è un saldo
        /// </summary>
        public bool Saldo { get; set; }

        /// <summary>
        /// Importo dell'acconto
        /// </summary>
        public decimal Acconto { get; set; }

        /// <summary>
        /// Sconto percentuale sul documento
        /// </summary>
        public decimal Sconto
        {
            get { return _sconto; }
            set
            {
                // The discount enters Imponibile, IVA and Totale, so all three are notified after
                // the stored value changes.
                SetProperty(ref _sconto, value);
                OnPropertyChanged(nameof(Imponibile));
                OnPropertyChanged(nameof(IVA));
                OnPropertyChanged(nameof(Totale));
            }
        }

        /// <summary>
        /// Per ordinamento nelle liste, più recenti in alto
        /// </summary>
        public override int CompareTo(Item item)
        {
            // The other document is compared to this one, which gives descending order: newer Data
            // first, and on the same Data the higher Numero first. Example: documents 3 and 7 on
            // the same day list 7 before 3.
            var o = item as DocumentoBase ;
            int comp1 = o.Data.CompareTo(Data);
            if (comp1 == 0)
                return o.Numero.CompareTo(Numero);
            else
                return comp1;
        }

        [JsonIgnore]
        public virtual string RiferimentoString
        {
            // Getter-only auto property never assigned in this class, so it returns null unless a
            // derived type overrides it.
            get;
        }


    }
}
