using System;
using System.Threading.Tasks;

namespace MelleZo.UWP
{
    // Members the parts of StampaPage call and none of them declares.
    public partial class StampaPage
    {
        // copies asked of the print task (PrintTask_Previewing)
        int numberofcopies
        {
            get { return (int)_numcopie; }
            // Negative values clamp to 0 before the cast, so -3 becomes 0 instead of wrapping to a
            // huge uint.
            set { _numcopie = (uint)Math.Max(value, 0); }
        }

        // the barcode of the lot being printed (Stampa(Lotto))
        string fileb;

        // toolbar "print": the print UI over printDocument
        void Print()
        {
            OnTapped(print, EventArgs.Empty);
        }

        // toolbar "share" / "email": the PDF of the pages shared or sent
        Task Attach(bool condividi = true, bool perEmail = false)
        {
            // perEmail wins over condividi, and with both false nothing happens. The task is
            // already complete, so callers do not wait for the share or send.
            if (perEmail) OnTapped(email, EventArgs.Empty);
            else if (condividi) OnTapped(share, EventArgs.Empty);
            return Task.CompletedTask;
        }

        // no print manager on this device: the pages as a PDF, opened with its application
        async void PrintFiles()
        {
            string file = await SavePdf(true);
            // A null path means the save failed or was cancelled.
            if (file != null) await Print(file);
        }
    }
}
