/*
 * A list of GruppoLotti groups that adds only a Nome.
 */
using MelleZo.Models;
using System;
using System.Collections.Generic;

namespace MelleZo.Util
{
    public class GruppoLottiInterni : List<GruppoLotti>
    {
        public String Nome { get; set; }
    }
}
