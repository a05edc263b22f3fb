/*
 * A list of RiepilogoIVA entries that also carries one document's header (date, number, causale,
 * client) and its accounting totals.
 */
using MelleZo.Models;
using System;
using System.Collections.Generic;

namespace MelleZo.Util
{
    public class GruppoIVA : List<RiepilogoIVA>
    {
        public DateTime Data { get; set; }
        public String Numero { get; set; }
        public String Causale { get; set; }
        public String Cliente { get; set; }

        /// <summary>
        /// These totals are plain settable values; nothing here derives them from the list's
        /// entries.
        /// </summary>
        public decimal ImponibileContabile { get; set; }
        public decimal IVAContabile { get; set; }
        public decimal CauzioneContabile { get; set; }
        public decimal TotaleContabile { get; set; }
    }
}
