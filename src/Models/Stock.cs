using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using MelleZo.Models.Listino;

namespace MelleZo.Models
{
    /// <summary>
    /// Stock
    /// </summary>
    public class Stock : Item
    {
        string _idlotto;
        DateTime _lastcontrol;
        Lotto _lotto;

        /// <summary>
        /// costruttore
        /// </summary>
        public Stock()
        {
            Scarichi = new System.Collections.ObjectModel.ObservableCollection<Scarico>();
            InfoListino = new InfoListino();
        }

        /// <summary>
        /// costruttore con lotto
        /// </summary>
        public Stock(Lotto lotto)
        {
            // The Lotto setter also fills IdLotto, CodiceArticolo and LottoBackup. The lotto must
            // not be null.
            Lotto = lotto;
            Scarichi = new System.Collections.ObjectModel.ObservableCollection<Scarico>();
            InfoListino = new InfoListino();
        }

        /// <summary>
        /// indica se alimento è esaurito
        /// </summary>
        public bool IsEsaurito { get; set; }

        /// <summary>
        /// switch per configuarare esaurimento (anche se cero) da giacenza
        /// </summary>
        public bool SwitchEsaurito { get; set; }

        /// <summary>
        /// id del lotto
        /// </summary>
        public string IdLotto   
        {
            get => _idlotto;
            set {
                _idlotto = value;
            }
        }
        public string CodiceArticolo { get; set; }

        /// <summary>
        /// Data ultimo controllo
        /// </summary>
        public DateTime LastControl
        {
            get {
                // The last check is never earlier than the lotto's creation. Raising it goes
                // through the setter, so reading can fire the alert notifications.
                if (Lotto != null && _lastcontrol < Lotto.DataCreazione)
                    LastControl = Lotto.DataCreazione;
                return _lastcontrol;
            }
            set {
                _lastcontrol = value;
                OnPropertyChanged("AlertUtilizzo");
                OnPropertyChanged("AlertMedia");
                OnPropertyChanged("AlertAttivo");
            }
        }

        /// <summary>
        /// indica se Alert è attivo
        /// </summary>
        [JsonIgnore]
        public bool AlertAttivo {
            get
            {
                return AlertUtilizzo || AlertMedia || AlertDeperimento;
            }
        }

        /// <summary>
        /// indica che nella settimana non c'è stato un utilizzo del lotto
        /// </summary>
        [JsonIgnore]
        public bool AlertUtilizzo {
            get {
                if (IsEsaurito)
                    return false;
                // No usage alert within 5 days of the last check. The window below covers the last
                // 5 days up to and including today.
                if (LastControl >= DateTime.Today.AddDays(-5))
                    return false;

                // Scans every weighing on each read. The alert is on when none in the window has a
                // line for this lotto.
                var pesate = AppManager.Pesate.Items.Where(a => a.Data <= DateTime.Today && a.Data > DateTime.Today.AddDays(-5));
                var pesata = pesate.FirstOrDefault(o => o.Lotti.FirstOrDefault(a => a.IdLotto == IdLotto) != null);
                     
                return pesata == null;
            }
        }

        /// <summary>
        /// indica se in giacenza ci sono scarichi per deperimento
        /// </summary>
        [JsonIgnore]
        public bool AlertDeperimento
        {
            get
            {
                if (IsEsaurito)
                    return false;
                // Any Deperimento discharge raises the alert, whatever its date.
                return Scarichi.FirstOrDefault(o => (o.Causale == CausalePesata.Deperimento)) != null;
            }
        }

        /// <summary>
        /// indica che il peso medio si è discostato dal 10%
        /// </summary>
        [JsonIgnore]
        public bool AlertMedia
        {
            get {
                if (IsEsaurito)
                    return false;
                if (LastControl >= DateTime.Today.AddDays(-5))
                    return false;

                decimal pmedio;

                // The expected weight per collo comes from the lotto, e.g. 100 kg over 10 colli
                // gives 10. Without colli there is no alert.
                if (Lotto != null && Lotto.Colli > 0)
                    pmedio = Lotto.QuantoDisponibile / Lotto.Colli;
                else
                    return false;

                foreach (var s in Scarichi)
                {
                    // Discharges with no pieces are skipped, which avoids dividing by zero.
                    if (s.Pezzi > 0)
                    {
                        var p = s.PesoNetto / s.Pezzi;
                        // Only shortfalls count. With an average of 10, 9 kg per piece (-10%)
                        // gives no alert, while 8.9 kg (-11%) gives one. Heavier pieces never
                        // trigger.
                        if (pmedio != 0 && (p- pmedio) / pmedio < -0.1m)
                            return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Serve in caso di cancellazione perchè lotti potrebbe non essere disponibile
        /// se mancano i riferimenti
        /// </summary>
        public Lotto LottoBackup { get; set; }

        /// <summary>
        /// lotto corrispondente
        /// </summary>
        [JsonIgnore]
        public Lotto Lotto  
        {
            get {
                // Resolved by id first, and LottoBackup only when the lookup fails. Every
                // successful lookup refreshes LottoBackup, so the stock can still be shown after
                // the lotto is deleted.
                if (_lotto == null)
                    _lotto = AppManager.Lotti.GetLotto(_idlotto);

                if (_lotto == null)
                    return LottoBackup;
                LottoBackup = _lotto;
                return _lotto; }
            set { 
                // The value must not be null, because Id and CodiceArticolo are read from it.
                _lotto = value;
                LottoBackup = _lotto;
                _idlotto = _lotto.Id;
                CodiceArticolo = value.CodiceArticolo;
                OnPropertyChanged("PezziResidui");
                OnPropertyChanged("PesoResiduo");
            }
        }

        /// <summary>
        /// scarichi effettuati
        /// </summary>
        public ObservableCollection<Scarico> Scarichi { get; set; }

        /// <summary>
        /// restituisce il ricavo da vendita
        /// </summary>
        [JsonIgnore]
        public decimal Ricavo
        {
            get {
                // In cloud mode, CLD discharges count as sales too.
                if (AppManager.InCLoud)
                    return Scarichi.Where(o => (o.Causale == CausalePesata.Vendita || o.Causale == CausalePesata.CLD)).Sum(o => o.PesoNetto * o.Prezzo);
                else
                    return Scarichi.Where(o => (o.Causale == CausalePesata.Vendita)).Sum(o => o.PesoNetto * o.Prezzo);
            }
        }

        /// <summary>
        /// indica quanti pezzi del "collo" mancano per terminare giacenza
        /// </summary>
        [JsonIgnore]
        public decimal PezziResidui { 
            get {
                if (Lotto == null)
                    return 0;
                // Colli minus the pieces discharged, e.g. 10 − (3 + 2) = 5. This is not clamped,
                // so it turns negative when more is discharged than stocked. The setter only
                // refreshes.
                return Lotto.Colli - Scarichi.Sum(o => o.Pezzi);
            }
            set
            {
                OnPropertyChanged("PezziResidui");
            }
        }

        /// <summary>
        /// Indica quanto in peso manca per terminare giacenza
        /// </summary>
        [JsonIgnore]
        public decimal PesoResiduo {
            get {
                if (Lotto == null)
                    return 0;
                // Available weight minus the net weight discharged. It is not clamped at zero.
                return Lotto.QuantoDisponibile - Scarichi.Sum(o => o.PesoNetto);
            }
            set
            {
                OnPropertyChanged("PesoResiduo");
            }
        }

        /// <summary>
        /// prima riga
        /// </summary>
        [JsonIgnore]
        public string Titolo1    
        {
            get {
                if (Lotto == null)
                    return "";
                return string.Format("{0} - {1} ({2})", Lotto.Codice, Lotto.Descrizione, Lotto.CodiceArticolo);
            }
        }

        /// <summary>
        /// seconda riga
        /// </summary>
        [JsonIgnore]
        public string Titolo2
        {
            get
            {
                if (Lotto == null)
                    return "";
                return "Costo: " + Lotto.Costo.ToString("c") + " - Prezzo Consigliato: " + Lotto.PrezzoConsigliato.ToString("c");
            }
        }

        /// <summary>
        /// Dettaglio disponibilità
        /// </summary>
        [JsonIgnore]
        public string Dettaglio2
        {
            get
            {
                return $"Numero disponibile: {PezziResidui}";
            }
        }

        /// <summary>
        /// dettaglio disponibilità
        /// </summary>
        [JsonIgnore]
        public string Dettaglio1
        {
            get
            {
                return $"Peso indicativo disponibile: {PesoResiduo}";
            }
        }

        /// <summary>
        /// dettaglio disponibilità
        /// </summary>
        [JsonIgnore]
        public string Costi1
        {
            get
            {
                if (Lotto == null)
                    return "";
                return "Ricavo: " + Ricavo.ToString("c");
            }
        }

        /// <summary>
        /// dettaglio disponibilità
        /// </summary>
        [JsonIgnore]
        public string Costi2
        {
            get
            {
                if (Lotto == null)
                    return "";
                return "Costo: " + Lotto.Imponibile.ToString("c");
            }
        }

        [JsonIgnore]
        public override string Text {
            get => Lotto?.Text;
            set { }
        }
        public override int CompareTo(Item item)
        {
            var st = item as Stock;
            // A missing Lotto on either side makes the stocks compare as equal.
            if (st == null || Lotto == null)
                return 0;
            if (st.Lotto == null)
                return 0;
            return Lotto.CompareTo(st.Lotto);
        }

        /// <summary>
        /// Indica se è stato selezionato un elemento dalla lista
        /// </summary>
        [JsonIgnore]
        public bool Selected { get; set; }

        /// <summary>
        /// flag generico per indicare se lo stock è stato rilevato durante controllo
        /// </summary>
        public int Rilevato { get; set; }

        /// <summary>
        /// informazioni listino (prezzo)
        /// </summary>
        public InfoListino InfoListino { get; set; }

        [JsonIgnore]
        public string CostoLotto {
            get {
                if (Lotto == null)
                    return "";
                // Shown with three decimals.
                return $"Costo: {Lotto.Costo:c3}";
            }
        }

        [JsonIgnore]
        public string PrezzoLotto
        {
            get
            {
                if (Lotto == null)
                    return "";
                return $"Prezzo: {Lotto.Prezzo:c3}";
            }
        }

        [JsonIgnore]
        public string DataFornitore
        {
            get
            {
                if (Lotto == null)
                    return "";

                // Linear search on every read. An unknown supplier leaves the text after the date
                // empty.
                var fornitore = AppManager.Fornitori.Items.FirstOrDefault(o => o.Id == Lotto.IdFornitore);

                return $"Data: {Lotto.DataCreazione:d} - {fornitore?.Text ?? ""}";
            }
        }


        #region Listino
        [JsonIgnore]
        public decimal PrezzoA  //Prezzo Cliente Tipo A (solitamente chi ti acquista poco) / Cioè quello "fisso" nel listino
        {
            get
            {
                // The list price applies only when it is positive; zero falls back to the lotto
                // price. Unlike RicaricoA, this needs a resolved Lotto.
                return InfoListino.PrezzoA>0?InfoListino.PrezzoA:Lotto.Prezzo; 
            }
            set
            {
                // RicaricoA is derived from PrezzoA, so both are notified. PrezzoB and PrezzoC
                // follow the same pattern.
                InfoListino.PrezzoA = value;
                OnPropertyChanged("PrezzoA");
                OnPropertyChanged("RicaricoA");
            }
        }

        //% di ricopero applicato
        [JsonIgnore]
        public decimal RicaricoA
        {
            get {
                if (Lotto == null)
                    return 0;
                // A zero cost gives 0 instead of dividing by zero. With Costo 4 and PrezzoA 5 the
                // result is 25. RicaricoB and RicaricoC work the same way.
                if (Lotto.Costo == 0)
                    return 0;
                else
                    return 100 * (PrezzoA - Lotto.Costo) / Lotto.Costo;
            }
        }

        [JsonIgnore]
        public decimal PrezzoB  //Prezzo Cliente Tipo B (di solito è quello che ti diciamo "il negoziato", il più basso di tutti) / Cioè per clientele grandi
        {
            get
            {
                return InfoListino.PrezzoB > 0 ? InfoListino.PrezzoB : Lotto.Prezzo; 
            }
            set
            {
                InfoListino.PrezzoB = value;
                OnPropertyChanged("PrezzoB");
                OnPropertyChanged("RicaricoB");
            }
        }

        //% di ricopero applicato
        [JsonIgnore]
        public decimal RicaricoB
        {
            get
            {
                if (Lotto == null)
                    return 0;
                if (Lotto.Costo == 0)
                    return 0;
                else
                    return 100 * (PrezzoB - Lotto.Costo) / Lotto.Costo;
            }
        }

        [JsonIgnore]
        public decimal PrezzoC  //Prezzo per altri clienti (E' il prezzo "della quotazione del mercato")
        {
            get
            {
                return InfoListino.PrezzoC > 0 ? InfoListino.PrezzoC : Lotto.Prezzo; 
            }
            set
            {
                InfoListino.PrezzoC = value;
                OnPropertyChanged("PrezzoC");
                OnPropertyChanged("RicaricoC");
            }
        }

        //% di ricopero applicato
        [JsonIgnore]
        public decimal RicaricoC
        {
            get
            {
                if (Lotto == null)
                    return 0;
                if (Lotto.Costo == 0)
                    return 0;
                else
                    return 100 * (PrezzoC - Lotto.Costo) / Lotto.Costo;
            }
        }
        #endregion
    }
}
