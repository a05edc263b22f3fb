// Stand-in for the FatturaElettronica package (not served here): the FatturaPA document model members MelleZo reads.
using System;
using System.Collections.Generic;

namespace FatturaElettronica.Common
{
    public class IdFiscaleIVA
    {
        public string IdPaese { get; set; }
        public string IdCodice { get; set; }
    }

    public class DatiAnagrafici
    {
        public IdFiscaleIVA IdFiscaleIVA { get; set; } = new IdFiscaleIVA();
    }
}

namespace FatturaElettronica.Ordinaria.BodyElements
{
    public class DatiGeneraliDocumento
    {
        public string TipoDocumento { get; set; }
        public DateTime Data { get; set; }
        public string Numero { get; set; }
    }

    public class DatiGenerali
    {
        public DatiGeneraliDocumento DatiGeneraliDocumento { get; set; } = new DatiGeneraliDocumento();
    }

    public class FatturaElettronicaBody
    {
        public DatiGenerali DatiGenerali { get; set; } = new DatiGenerali();
    }
}

namespace FatturaElettronica.Ordinaria.FatturaElettronicaHeader
{
    using FatturaElettronica.Common;

    public class DatiTrasmissione
    {
        public string ProgressivoInvio { get; set; }
    }

    public class Soggetto
    {
        public DatiAnagrafici DatiAnagrafici { get; set; } = new DatiAnagrafici();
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
    public class FatturaOrdinaria
    {
        public FatturaElettronicaHeader.FatturaElettronicaHeader FatturaElettronicaHeader { get; set; } = new FatturaElettronicaHeader.FatturaElettronicaHeader();
        public List<BodyElements.FatturaElettronicaBody> FatturaElettronicaBody { get; set; } = new List<BodyElements.FatturaElettronicaBody>();
    }
}
