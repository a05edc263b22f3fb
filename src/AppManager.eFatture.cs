/*
 * Builds an ordinary FatturaPA invoice object from a sales document with the FatturaElettronica
 * library. The header takes the transmission data, with the company from the AZIENDA setting as
 * seller and the document's customer as buyer. The body takes the document type, date, number,
 * total, lines and VAT summary. IdFiscale splits a VAT number into country and code, and
 * SoggettoFattura maps a Fornitore onto the library's Soggetto for both parties.
 */
using System.Linq;
using FatturaElettronica.Common;
using FatturaElettronica.Ordinaria;
using FatturaElettronica.Ordinaria.BodyElements;
using FatturaElettronica.Ordinaria.FatturaElettronicaHeader;
using MelleZo.Models;
using MelleZo.Models.Documenti;

namespace MelleZo
{
    public static partial class AppManager
    {
        //Cliente di cui mostrare il registro delle fatture elettroniche
        public static string FilterRegistroView { get; set; }

        //La fattura elettronica (FatturaPA ordinaria) di un documento di vendita: cedente è l'azienda (impostazione AZIENDA),
        //cessionario il cliente del documento; righe, riepilogo IVA e totale sono quelli del documento
        public static FatturaOrdinaria CreaFatturaElettronica(DocumentoUscita doc, string progressivo)
        {
            var azienda = Impostazioni.GetImpostazione<Fornitore>("AZIENDA");
            var fattura = new FatturaOrdinaria();
            var header = fattura.FatturaElettronicaHeader;
            header.DatiTrasmissione.IdTrasmittente = IdFiscale(azienda);
            header.DatiTrasmissione.ProgressivoInvio = progressivo;
            // A customer with no SDI code gets the recipient code of seven zeros.
            header.DatiTrasmissione.CodiceDestinatario = string.IsNullOrEmpty(doc.Cliente?.SDI) ? "0000000" : doc.Cliente.SDI;
            header.CedentePrestatore = SoggettoFattura(azienda);
            // Only RegimeFiscale.Ordinario maps to RF01; any other value becomes RF02.
            header.CedentePrestatore.DatiAnagrafici.RegimeFiscale = azienda.RegimeFiscale == RegimeFiscale.Ordinario ? "RF01" : "RF02";
            // With no customer an empty Fornitore is used, so the buyer section is still built,
            // with blank data and Nazione "IT".
            header.CessionarioCommittente = SoggettoFattura(doc.Cliente ?? new Fornitore());

            var body = new FatturaElettronicaBody();
            var dati = body.DatiGenerali.DatiGeneraliDocumento;
            // NotaCredito gives TD04, NotaDebito gives TD05, FatturaDifferita gives TD24, and
            // every other reason gives TD01.
            dati.TipoDocumento = doc.Causale == CausaleDocumentoUscita.NotaCredito ? "TD04" : doc.Causale == CausaleDocumentoUscita.NotaDebito ? "TD05" : doc.Causale == CausaleDocumentoUscita.FatturaDifferita ? "TD24" : "TD01";
            dati.Divisa = "EUR";
            dati.Data = doc.Data.Date;
            // The number is the plain concatenation: Numero 12 with suffix "/A" gives "12/A".
            dati.Numero = $"{doc.Numero}{doc.SuffissoNumero}";
            dati.ImportoTotaleDocumento = doc.Totale.Tronca();

            var iva = doc.GetDettaglioIVA();
            var righe = body.DatiBeniServizi.DettaglioLinee;
            // Service documents get one line per service. Goods documents get one line per VAT
            // rate instead, with quantity 1 and the rate's taxable amount as the price, for
            // example "Merce IVA 22%".
            if (doc.IsServizio)
                foreach (var servizio in doc.Servizi)
                    righe.Add(new DettaglioLinee { Descrizione = servizio.Descrizione, Quantita = servizio.Quanto, PrezzoUnitario = servizio.Prezzo, PrezzoTotale = servizio.Imponibile.Tronca(), AliquotaIVA = servizio.CodiceIVA?.PercentualeIVA ?? 0 });
            else
                foreach (var riep in iva)
                    righe.Add(new DettaglioLinee { Descrizione = $"Merce IVA {riep.Percentuale}%", Quantita = 1, PrezzoUnitario = riep.Imponibile.Tronca(), PrezzoTotale = riep.Imponibile.Tronca(), AliquotaIVA = riep.Percentuale });
            // Lines are numbered from 1 only after all of them are added, whichever branch built
            // them.
            for (int i = 0; i < righe.Count; i++)
                righe[i].NumeroLinea = i + 1;
            // The VAT summary always comes from GetDettaglioIVA, in both line modes.
            foreach (var riep in iva)
                body.DatiBeniServizi.DatiRiepilogo.Add(new DatiRiepilogo { AliquotaIVA = riep.Percentuale, ImponibileImporto = riep.Imponibile.Tronca(), Imposta = riep.IVA.Tronca() });

            fattura.FatturaElettronicaBody.Add(body);
            return fattura;
        }

        internal static IdFiscaleIVA IdFiscale(Fornitore soggetto)
        {
            var piva = (soggetto.PartitaIVA ?? "").Replace(" ", "");
            // Spaces are removed first. "IT 01234567890" becomes IdPaese "IT" and IdCodice
            // "01234567890", and "DE123456789" gives "DE" and "123456789". A number with no two
            // leading letters keeps its digits and gets "IT".
            var paese = piva.Length > 2 && char.IsLetter(piva[0]) && char.IsLetter(piva[1]) ? piva.Substring(0, 2) : "IT";
            return new IdFiscaleIVA { IdPaese = paese, IdCodice = piva.StartsWith(paese) ? piva.Substring(2) : piva };
        }

        static Soggetto SoggettoFattura(Fornitore soggetto)
        {
            var s = new Soggetto();
            // Without a VAT number no IdFiscaleIVA is written, and the party is identified by
            // CodiceFiscale alone.
            if (!string.IsNullOrEmpty(soggetto.PartitaIVA))
                s.DatiAnagrafici.IdFiscaleIVA = IdFiscale(soggetto);
            else
                s.DatiAnagrafici.IdFiscaleIVA = null;
            s.DatiAnagrafici.CodiceFiscale = soggetto.CodiceFiscale;
            s.DatiAnagrafici.Anagrafica.Denominazione = soggetto.Nome;
            s.Sede = new Sede { Indirizzo = soggetto.Indirizzo, CAP = soggetto.CAP, Comune = soggetto.Citta, Provincia = soggetto.Provincia, Nazione = string.IsNullOrEmpty(soggetto.Paese) ? "IT" : soggetto.Paese };
            return s;
        }
    }
}
