using Newtonsoft.Json;
using System;
using System.IO.Compression;

namespace NovaEFatture
{
    /// <summary>
    /// Rappresenta un file di notifica che lo SDI comunica per una  determinata fattura.
    /// Le sue funzioni sono di permettere il tracciamento della fattura nello stato di consegna dal SdI.
    /// </summary>
    public class SDI_Comunicazione
    {
        public Guid idDocumento { get; set; }
        public string NumeroDocumento { get; set; }
        public string TipoDocumento { get; set; }
        public string CodiceIVAFornitore { get; set; }
        public string CodiceIVACliente { get; set; }
        public DateTime DataDocumento { get; set; }
        /// <summary>
        /// Nothing here keeps this in step with DataDocumento, so set both together.
        /// </summary>
        public int AnnoDocumento { get; set; }
        public DateTime DataComunicazione { get; set; }
        public string Comunicazione { get; set; }
        public string Stato { get; set; }
        public string SupportoInvio { get; set; }
        public string NomeFile { get; set; }
        public string IdentificativoSdI { get; set; }
        /// <summary>
        /// The setter is internal, so only code in this assembly can record the delivery time;
        /// outside callers can only read it.
        /// </summary>
        public DateTime DataOraConsegna { get; internal set; }
        public Guid UidCode { get; set; }
    }
}
