/*
 * GetLocation returns a location as text, and NavigaVerso takes an IndirizzoSpedizione; both
 * receive the calling Page.
 */
using System.Threading.Tasks;
using MelleZo.Models;
using Xamarin.Forms;

namespace MelleZo.Services
{
    public interface IGetLocation
    {
        Task<string> GetLocation(Page parent);
        Task<string> NavigaVerso(IndirizzoSpedizione indirizzo, Page parent);
    }
}
