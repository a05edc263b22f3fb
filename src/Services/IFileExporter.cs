/*
 * Exports text built up in a StringBuilder, either as plain text or as CSV.
 */
using System.Text;
using System.Threading.Tasks;

namespace MelleZo.Services
{
    public interface IFileExporter
    {
        Task ExportTxtAsync(StringBuilder builder);
        Task ExportCSVAsync(StringBuilder builder);
    }
}
