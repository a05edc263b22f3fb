// Stand-in for the FatturaElettronica package (not served here): the FatturaPA document model members MelleZo reads and writes.
// Names of the classes and properties are the FatturaPA element names, so that XmlSerializer writes and reads a FatturaPA file.
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace FatturaElettronica.Common
{
    public class IdFiscaleIVA
    {
        public string IdPaese { get; set; }
        public string IdCodice { get; set; }
    }

    public class Anagrafica
    {
        public string Denominazione { get; set; }
    }

    public class DatiAnagrafici
    {
        public IdFiscaleIVA IdFiscaleIVA { get; set; } = new IdFiscaleIVA();
        public string CodiceFiscale { get; set; }
        public Anagrafica Anagrafica { get; set; } = new Anagrafica();
        public string RegimeFiscale { get; set; }
    }

    public class Sede
    {
        public string Indirizzo { get; set; }
        public string CAP { get; set; }
        public string Comune { get; set; }
        public string Provincia { get; set; }
        public string Nazione { get; set; }
    }
}

namespace FatturaElettronica.Ordinaria.BodyElements
{
    public class DatiGeneraliDocumento
    {
        public string TipoDocumento { get; set; }
        public string Divisa { get; set; }
        [XmlElement(DataType = "date")]
        public DateTime Data { get; set; }
        public string Numero { get; set; }
        public decimal ImportoTotaleDocumento { get; set; }
    }

    public class DatiGenerali
    {
        public DatiGeneraliDocumento DatiGeneraliDocumento { get; set; } = new DatiGeneraliDocumento();
    }

    public class DettaglioLinee
    {
        public int NumeroLinea { get; set; }
        public string Descrizione { get; set; }
        public decimal Quantita { get; set; }
        public decimal PrezzoUnitario { get; set; }
        public decimal PrezzoTotale { get; set; }
        public decimal AliquotaIVA { get; set; }
        public string Natura { get; set; }
    }

    public class DatiRiepilogo
    {
        public decimal AliquotaIVA { get; set; }
        public string Natura { get; set; }
        public decimal ImponibileImporto { get; set; }
        public decimal Imposta { get; set; }
    }

    public class DatiBeniServizi
    {
        [XmlElement("DettaglioLinee")]
        public List<DettaglioLinee> DettaglioLinee { get; set; } = new List<DettaglioLinee>();
        [XmlElement("DatiRiepilogo")]
        public List<DatiRiepilogo> DatiRiepilogo { get; set; } = new List<DatiRiepilogo>();
    }

    public class FatturaElettronicaBody
    {
        public DatiGenerali DatiGenerali { get; set; } = new DatiGenerali();
        public DatiBeniServizi DatiBeniServizi { get; set; } = new DatiBeniServizi();
    }
}

namespace FatturaElettronica.Ordinaria.FatturaElettronicaHeader
{
    using FatturaElettronica.Common;

    public class DatiTrasmissione
    {
        public IdFiscaleIVA IdTrasmittente { get; set; } = new IdFiscaleIVA();
        public string ProgressivoInvio { get; set; }
        public string FormatoTrasmissione { get; set; } = "FPR12";
        public string CodiceDestinatario { get; set; }
    }

    public class Soggetto
    {
        public DatiAnagrafici DatiAnagrafici { get; set; } = new DatiAnagrafici();
        public Sede Sede { get; set; } = new Sede();
    }

    public class FatturaElettronicaHeader
    {
        public DatiTrasmissione DatiTrasmissione { get; set; } = new DatiTrasmissione();
        public Soggetto CedentePrestatore { get; set; } = new Soggetto();
        public Soggetto CessionarioCommittente { get; set; } = new Soggetto();
    }
}

namespace FatturaElettronica.Ordinaria
{
    /// <summary>
    /// Only these members are modelled, so a file written here holds just these elements, whereas
    /// the package models the whole FatturaPA schema, including payment data and attachments.
    /// </summary>
    [XmlRoot("FatturaElettronica", Namespace = FatturaOrdinaria.Namespace)]
    public class FatturaOrdinaria
    {
        public const string Namespace = "http://ivaservizi.agenziaentrate.gov.it/docs/xsd/fatture/v1.2";

        [XmlAttribute("versione")]
        public string Versione { get; set; } = "FPR12";

        [XmlElement(Namespace = "")]
        public FatturaElettronicaHeader.FatturaElettronicaHeader FatturaElettronicaHeader { get; set; } = new FatturaElettronicaHeader.FatturaElettronicaHeader();
        [XmlElement("FatturaElettronicaBody", Namespace = "")]
        public List<BodyElements.FatturaElettronicaBody> FatturaElettronicaBody { get; set; } = new List<BodyElements.FatturaElettronicaBody>();
    }
}
