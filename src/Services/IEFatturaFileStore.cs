/*
 * Exports one FatturaOrdinaria to a named file or a whole eFattura list, and imports an eFattura
 * from a string parameter.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MelleZo.Models.eFatture;
using FatturaElettronica.Ordinaria;

namespace MelleZo.Services
{
    public interface IEFatturaFileStore
    {
        Task ExportAsync(FatturaOrdinaria fattura,string filename);
        Task ExportAllAsync(List<eFattura> fatture);
        Task<eFattura> ImportAsync(string param);
    }
}
