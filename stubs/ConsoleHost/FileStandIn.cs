// Stand-in for the platform head's file pickers: CSV/text exports and FatturaPA XML export/import on files in one folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using FatturaElettronica.Extensions;
using FatturaElettronica.Ordinaria;
using MelleZo.Models.eFatture;
using MelleZo.Services;

namespace MelleZo.ConsoleHost
{
    /// <summary>Writes each export as a new file in <see cref="Cartella"/>; an import reads the named file there, or the newest .xml.</summary>
    public sealed class FileStandIn : IFileExporter, IEFatturaFileStore
    {
        public FileStandIn(string cartella)
        {
            Cartella = Path.GetFullPath(cartella);
            Directory.CreateDirectory(Cartella);
        }

        public string Cartella { get; }
        public string UltimoFile { get; private set; }

        string Nuovo(string estensione) => Path.Combine(Cartella, $"export_{DateTime.Now:yyyyMMdd_HHmmss_fff}.{estensione}");

        Task Scritto(string path)
        {
            UltimoFile = path;
            Console.WriteLine($"(file written: {path})");
            return Task.CompletedTask;
        }

        public Task ExportTxtAsync(StringBuilder builder) { var p = Nuovo("txt"); File.WriteAllText(p, builder.ToString(), Encoding.UTF8); return Scritto(p); }

        public Task ExportCSVAsync(StringBuilder builder) { var p = Nuovo("csv"); File.WriteAllText(p, builder.ToString(), Encoding.UTF8); return Scritto(p); }

        public Task ExportAsync(FatturaOrdinaria fattura, string filename)
        {
            var p = Path.Combine(Cartella, Path.GetFileName(filename));
            fattura.WriteXml(p);
            return Scritto(p);
        }

        public async Task ExportAllAsync(List<eFattura> fatture)
        {
            foreach (var fattura in fatture)
                if (fattura.Documento == null)
                    Console.WriteLine($"(no XML for {fattura.DocText}: the e-invoice was never made)");
                else
                    await ExportAsync(fattura.Documento, fattura.NomeFile ?? $"{fattura.Id}.xml");
        }

        public Task<eFattura> ImportAsync(string param)
        {
            var p = string.IsNullOrEmpty(param)
                ? new DirectoryInfo(Cartella).GetFiles("*.xml").OrderByDescending(o => o.LastWriteTimeUtc).FirstOrDefault()?.FullName
                : Path.Combine(Cartella, param);
            if (p == null || !File.Exists(p))
            {
                Console.WriteLine($"(no file to import in {Cartella})");
                return Task.FromResult<eFattura>(null);
            }
            var documento = new FatturaOrdinaria();
            documento.ReadXml(p);
            Console.WriteLine($"(file read: {p})");
            return Task.FromResult(new eFattura { Id = Guid.NewGuid().ToString(), Documento = documento, NomeFile = Path.GetFileName(p), DataTrasmissione = File.GetLastWriteTime(p) });
        }
    }
}
