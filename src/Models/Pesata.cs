/*
 * Models a weighing session for a client made of ordered lot lines. The file also holds a product
 * type with code, unit and VAT code, and an unloading record that ties a lot line to a client,
 * document and weighing. Gross weight sums each line's net weight plus its piece tare and then
 * adds the session's own tare. Sessions sort newest first, and their description shows whether a
 * document has been registered.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace MelleZo.Models
{
    public class Pesata : Item
    {
        private string _idCliente;
        private decimal _tara;
        private string _idImballo;

        public Pesata()
        {
            Lotti = new System.Collections.ObjectModel.ObservableCollection<LottoOrdinato>();
        }

        public string IdCliente { get { return _idCliente; } set { SetProperty(ref _idCliente, value); } }
        public bool Attivo { get; set; }
        public CausalePesata Causale { get; set; }
        [JsonIgnore]
        public override DateTime? DataRiferimento
        {
            get
            {
                // Without a linked document the base reference date is used, except for spoilage,
                // which reports the session date; once a document id is set, the session date is
                // used.
                if (string.IsNullOrEmpty(IdDocumento) && Causale != CausalePesata.Deperimento)
                    return base.DataRiferimento;
                return Data;

            }
        }
        /// <summary>
        /// A line with no lot counts zero tare. Two lines of 10 net, each with 2 pieces at 0.5
        /// tare, plus a session tare of 1 give 11 + 11 + 1 = 23. The setter ignores its value and
        /// only raises the change.
        /// </summary>
        [JsonIgnore]
        public decimal PesoLordo { get { return Lotti.Sum(o => o.Netto + (o.Lotto?.Tara ?? 0) * o.NumeroColli) + _tara; } set { OnPropertyChanged("PesoLordo"); } }

        public decimal Tara { get { return _tara; } set { SetProperty(ref _tara, value); } }
        public string IdImballo { get { return _idImballo; } set { SetProperty(ref _idImballo, value); } }
        public DateTime? DataDocumento { get; set; }
        public string NumeroDocumento { get; set; }
        public DateTime Data { get; set; }
        public TimeSpan Ora { get; set; }
        public decimal PesoNetto => 0;
        public string NomePrivato { get; set; }
        public string Codice
        {
            get
            {
                // Combines the year with the sequence number padded to five digits, so year Y and
                // NumCode 42 give "Y.00042".
                return Data.Year.ToString() + "." + NumCode.ToString().PadLeft(5, '0');
            }
        }
        public string IdDocumento { get; set; }
        public CausaleDocumentoUscita TipoDocumento { get; set; }
        /// <summary>
        /// Setting false leaves the reason unchanged; only true assigns it.
        /// </summary>
        [JsonIgnore]
        public bool IsCLD { get => Causale == CausalePesata.CLD; set { if (value) Causale = CausalePesata.CLD; } }

        public System.Collections.ObjectModel.ObservableCollection<LottoOrdinato> Lotti { get; set; }

        public override int CompareTo(Item item)
        {
            // The comparison runs on the other item's date, so later dates sort first; comparing
            // with a non-weighing item falls back to the base ordering.
            if (item is Pesata p)
                return p.Data.CompareTo(Data);
            return base.CompareTo(item);
        }

        [JsonIgnore]
        public override string Text { get => _idCliente; set => IdCliente = value; }
        [JsonIgnore]
        public string ClienteName => AppManager.Clienti.GetItem(IdCliente)?.Nome;
        [JsonIgnore]
        public string ControlloLotti
        {
            get
            {                
                // Counts the rows and the total pieces; as with PesoLordo, the setter only raises
                // the notification.
                return $"righe: {Lotti.Count} colli: {Lotti.Sum(o => o.NumeroColli)}";
            }
            set
            {
                OnPropertyChanged("ControlloLotti");
            }
        }
        [JsonIgnore]
        public override string Description
        {
            get
            {
                string doc = "NON registrato";
                // Only a null document id counts as unregistered; an empty id still produces the
                // document text.
                if (IdDocumento != null)
                {
                    doc = $"{TipoDocumento.ToString()} numero {NumeroDocumento} del {DataDocumento:d}";
                }
                return $"Data: {Data:d} - Peso {PesoLordo:n1} - {doc}";
            }
            set
            {
            }

        }
    }

    public class Prodotto : Item
    {
        public Prodotto()
        {
        }

        public string Codice { get; set; }
        public string Descrizione { get; set; }
        public string UM { get; set; }
        public CodiceIVA CodiceIVA { get; set; }
        public decimal GiorniScadenza { get; set; }

        /// <summary>
        /// Description and Text are aliases for the description and code fields.
        /// </summary>
        public override string Description { get => Descrizione; set => Descrizione = value; }
        public override string Text { get => Codice; set => Codice = value; }
    }

    public class Scarico : Item
    {
        public string IdLotto { get; set; }
        public string IdLottoOrdinato { get; set; }
        public string IdCliente { get; set; }
        public string IdDocumento { get; set; }
        public string IdPesata { get; set; }
        public decimal Pezzi { get; set; }
        public decimal PesoNetto { get; set; }
        public decimal Prezzo { get; set; }
        public CausalePesata Causale { get; set; }
        public DateTime Data { get; set; }
    }
}
