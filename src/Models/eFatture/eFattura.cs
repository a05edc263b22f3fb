/*
 * An electronic-invoice record that tracks a transmission status string, a file name and an
 * identifier. It links either to an incoming document it holds or, through IdFatturaAssociata, to
 * outgoing documents looked up on each access in the shared pro-forma and sent collections.
 * Sorting prefers records whose sent document exists, then pro-forma ones; incoming records sort
 * by date and number. Status flags derive from the Stato text.
 */
using System;
using Newtonsoft.Json;
using MelleZo.Models.Documenti;

namespace MelleZo.Models.eFatture
{
    public enum StatoEFattura
    {
        DaInviare, Inviato, Consegnato, MancataConsegna, Scartato
    }

    public class eFattura:Item
    {
        public string IdFatturaAssociata { get; set; }

        [JsonIgnore]
        public DocumentoUscita DocumentoUscita
        {
            // Looked up on every access, so the result follows the current contents of the
            // pro-forma collection.
            get => AppManager.FattureProForma.GetItem2(IdFatturaAssociata);
        }

        [JsonIgnore]
        public DocumentoUscita DocumentoUscitaInviato
        {
            // Uses the same id as the pro-forma lookup, but searches the sent-documents
            // collection.
            get => AppManager.DDTUscita.GetItem2(IdFatturaAssociata);
        }

        public DocumentoIngresso DocumentoIngresso { get; set; }


        string _stato;
        /// <summary>
        /// Stato is free text. The flags below compare it against literal words, not against the
        /// StatoEFattura enum.
        /// </summary>
        public string Stato
        {
            get => _stato;
            set { _stato = value; OnPropertyChanged("Stato"); }
        }

        public int Numero { get; set; }
        public DateTime Data { get; set; }


        public FatturaElettronica.Ordinaria.FatturaOrdinaria Documento { get; set; }

        public DateTime DataTrasmissione { get; set; }

        public string NomeFile { get; set; }

        public string IdentificativoSdI { get; set; }

        public override int CompareTo(Item item)
        {
            if(item is eFattura f)
            {
                // Records without an incoming document are outgoing. They are sorted by their
                // linked documents.
                if (DocumentoIngresso == null)
                {
                    DocumentoUscita fattura1, fattura2;

                    fattura1 = f.DocumentoUscitaInviato;
                    fattura2 = DocumentoUscitaInviato;

                    // Records with a sent document come before those without. When both have one,
                    // the documents' own order decides. When neither has one, the pro-forma
                    // documents are compared the same way, and if those are also missing the
                    // records compare equal.
                    if (fattura1 == null && fattura2 != null)
                        return 1;
                    else if (fattura1 != null && fattura2 == null)
                        return -1;
                    else if (fattura1 != null && fattura2 != null)
                        return fattura2.CompareTo(fattura1);

                    fattura1 = f.DocumentoUscita;
                    fattura2 = DocumentoUscita;

                    if (fattura1 == null && fattura2 != null)
                        return 1;
                    else if (fattura1 != null && fattura2 == null)
                        return -1;
                    else if (fattura1 != null && fattura2 != null)
                        return fattura2.CompareTo(fattura1);
                }
                else
                {
                    // Incoming records sort newest date first, then by higher number on the same
                    // day.
                    var b = f.Data.Date.CompareTo(Data.Date);
                    if (b == 0)
                        b = f.Numero.CompareTo(Numero);
                    return b;
                }
            }

            return 0;
        }

        public bool PossoInviare
        {
            get => AppManager.Postazione == TipoPostazione.Amministrativa;
        }

        public bool DaInviare
        {
            // Returns false once Stato reads "Consegnato", whatever the flag holds. The flag
            // itself starts as true.
            get => Stato != "Consegnato" && _daInviare;
            set { _daInviare = value; OnPropertyChanged("DaInviare"); }
        }

        bool _daInviare = true;

        bool _daAccettare;
        public bool DaAccettare
        {
            get => _daAccettare;
            set { _daAccettare = value; OnPropertyChanged("DaAccettare"); }
        }

        [JsonIgnore]
        public bool DaControllare => Stato != "Da Inviare" && Stato != "Consegnato" && Stato != "Mancata consegna" && Stato != "Scartato";

        [JsonIgnore]
        public bool Scartato { get => Stato == "Scartato"; set => OnPropertyChanged("Scartato"); }

        [JsonIgnore]
        public string IdCliente => (DocumentoUscitaInviato ?? DocumentoUscita)?.Cliente?.Id;

        [JsonIgnore]
        public string DocText => DocumentoUscitaInviato?.Text ?? DocumentoUscita?.Text;
        [JsonIgnore]
        public string DocDescription => DocumentoUscitaInviato?.Description ?? $"PROFORMA {DocumentoUscita?.Description}";
    }
}
