using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace MelleZo.Models
{
    /// <summary>
    /// Fornitore
    /// </summary>
    public class Fornitore : Item
    {
        /// <summary>
        /// Backing field for IndirizzoVerificato, so that its setter can raise change
        /// notifications.
        /// </summary>
        bool _iv = false;

        /// <summary>
        /// Costruttore
        /// </summary>
        public Fornitore()
        {
            Contatti = new ObservableCollection<Contatto>();
        }

        /// <summary>
        /// Codice
        /// </summary>
        public string Codice { get; set; }

        /// <summary>
        /// Nome commerciale
        /// </summary>
        public string Nome { get; set; }

        /// <summary>
        /// Nome referente
        /// </summary>
        public string NomeReferente { get; set; }

        /// <summary>
        /// Slogan
        /// </summary>
        public string Slogan { get; set; }

        /// <summary>
        /// indirizzo
        /// </summary>
        public string Indirizzo { get; set; }

        /// <summary>
        /// indirizzo
        /// </summary>
        public string Indirizzo2 { get; set; }


        /// <summary>
        /// citta
        /// </summary>
        public string Citta { get; set; }

        /// <summary>
        /// cap
        /// </summary>
        public string CAP { get; set; }

        /// <summary>
        /// Provincia
        /// </summary>
        public string Provincia { get; set; }

        /// <summary>
        /// Nazione - Stato
        /// </summary>
        public string Paese { get; set; }

        /// <summary>
        /// Partita IVA
        /// </summary>
        public string PartitaIVA { get; set; }

        /// <summary>
        /// Codice fiscale
        /// </summary>
        public string CodiceFiscale { get; set; }

        /// <summary>
        /// indica la posizione destinatario stazionario o mobile
        /// </summary>
        public string Posizione { get; set; }

        /// <summary>
        /// indica se l'indirizzo è stato verificato o forzato
        /// </summary>
        public bool IndirizzoVerificato 
        {
            get => _iv;
            set
            {
                _iv = value;
                // Both names are raised so that bindings to IndirizzoNonVerificato also refresh,
                // since that property has no setter of its own.
                OnPropertyChanged("IndirizzoNonVerificato");
                OnPropertyChanged("IndirizzoVerificato");
            }
        }

        /// <summary>
        /// indica se l'indirizzo è forzato
        /// </summary>
        [JsonIgnore]
        public bool IndirizzoNonVerificato { get => !IndirizzoVerificato; }

        /// <summary>
        /// lista contatti
        /// </summary>
        public ObservableCollection<Contatto> Contatti { get; set; }

        /// <summary>
        /// primo contatto
        /// </summary>
        [JsonIgnore]
        public Contatto ContattoPrincipale
        {
            get
            {
                // With an empty list this returns null, so callers must check the result before
                // reading the contact.
                if (Contatti.Count > 0)
                    return Contatti[0];
                return null;
            }
        }

        /// <summary>
        /// note
        /// </summary>
        public string Nota { get; set; }

        /// <summary>
        /// conti bancari per il bonifico
        /// </summary>
        public string IBANS { get; set; }

        /// <summary>
        /// Tipo di cliente
        /// </summary>
        [JsonIgnore]
        public virtual string Tipo { 
            // Derived types can override this to label themselves differently. The value is never
            // serialized.
            get {
                return "Fornitore";
            }
        }

        /// <summary>
        /// info dal tipo di pagamento
        /// </summary>
        public TerminiPagamento TerminiPagamentoPredefinito { get; set; }

        /// <summary>
        /// regime fiscale
        /// </summary>
        public RegimeFiscale RegimeFiscale { get; set; }

        [JsonIgnore]
        public override string Text
        {
            get { return Nome; }
            // Text is another name for Nome, so writing Text renames the supplier.
            set { Nome = value; }
        }

        [JsonIgnore]
        public override string Description
        {
            // Built from Codice and PartitaIVA. The setter discards any value, so the description
            // always follows those fields.
            get { return $"codice: {CodiceCliente} - P.IVA: {PartitaIVA}"; }
            set { }
        }

        [JsonIgnore]
        public string CodiceCliente { get => Codice; }

        [JsonIgnore]
        public string Dettaglio1
        {
            get
            {
                return Nome;
            }
        }

        [JsonIgnore]
        public string Dettaglio2
        {
            get
            {
                // Lines are separated by carriage returns. A null phone or fax shows " - " and a
                // null email shows nothing. Null address parts and a null note render as empty
                // text.
                return $"{Indirizzo} {Citta} {CAP} ({Provincia})\rTel. {Telefono??" - "} Fax {Fax ?? " - "}\remail: {Email ?? ""}\r{Nota}";
            }
        }
        public string Tag { get; set; }

        /// <summary>
        /// sistema di fatturazione
        /// </summary>
        public string SDI { get; set; }

        /// <summary>
        /// indica se il fornitore è disabilitato
        /// </summary>
        public bool Disabilitato { get; set; }

        /// <summary>
        /// email
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// pec
        /// </summary>
        public string Pec { get; set; }

        /// <summary>
        /// sito web
        /// </summary>
        public string Web { get; set; }

        /// <summary>
        /// Telefono
        /// </summary>
        public string Telefono { get; set; }

        /// <summary>
        /// Fax
        /// </summary>
        public string Fax { get; set; }

        /// <summary>
        /// Not serialized. Only Disabilitato is stored, and this property is its inverse for
        /// bindings.
        /// </summary>
        [JsonIgnore]
        public bool Attivo { get { return !Disabilitato; } set { Disabilitato = !value; } }

        [JsonIgnore]
        public string IndirizzoString
        {
            get
            {
                // With no second address line the result is Indirizzo alone, with no trailing
                // carriage return.
                if (string.IsNullOrEmpty(Indirizzo2))
                    return Indirizzo;
                return Indirizzo + "\r" + Indirizzo2;
            }
        }
    }
}
