/*
 * Holds an ordinary electronic invoice together with its transmission date, sending channel, file
 * name, SdI identifier and unique code.
 */
using System;

namespace NovaEFatture
{
    public class SDI_Documento
    {
        public FatturaElettronica.Ordinaria.FatturaOrdinaria Documento { get; set; }
        public DateTime DataTrasmissione { get; set; }
        public string SupportoInvio { get; set; }
        public string NomeFile { get; set; }
        public string IdentificativoSdI { get; set; }
        public Guid UidCode { get; set; }
    }
}
