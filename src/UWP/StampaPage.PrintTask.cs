using System;
using System.Collections.Generic;
using Windows.Graphics.Printing;
using Windows.Graphics.Printing.OptionDetails;
using Xamarin.Essentials;
using Xamarin.Forms;
using MelleZo.Services;
using MelleZo.Views;

namespace MelleZo.UWP
{
    public partial class StampaPage : ContentPage, IStampa
    {
#if false // repeated: StampaPage.xaml.cs declares these fields
        private static IPrintDocumentSource printSource;
        private static PrintTask printTask;
        private static bool landscape;
#endif

        void PrintTaskSourceRequested(PrintTaskSourceRequestedArgs sourceRequested)
        {

            if (landscape)
                printTask.Options.Orientation = PrintOrientation.Landscape;

            // Select page range options.
            printTask.Options.PageRangeOptions.AllowCurrentPage = true;
            printTask.Options.PageRangeOptions.AllowAllPages = true;
            printTask.Options.PageRangeOptions.AllowCustomSetOfPages = true;

            //
            // Choose the printer options to be shown.
            // The order in which the options are appended determines the order in which they appear in the UI
            //
            PrintTaskOptionDetails printDetailedOptions = PrintTaskOptionDetails.GetFromPrintTaskOptions(printTask.Options);
            IList<string> displayedOptions = printDetailedOptions.DisplayedOptions;
            displayedOptions.Clear();
            displayedOptions.Add(StandardPrintTaskOptions.Copies);
            displayedOptions.Add(StandardPrintTaskOptions.Orientation);
            displayedOptions.Add(StandardPrintTaskOptions.ColorMode);
            displayedOptions.Add(StandardPrintTaskOptions.CustomPageRanges);

            printDetailedOptions.OptionChanged += printDetailedOptions_OptionChanged;


            try
            {
                AppManager.Logger.Log(LogLevel.Debug, nameof(StampaPage), "Printing job");
                sourceRequested.SetSource(printSource);
            }
            catch (Exception er)
            {
                MessagingCenter.Send(er, "Error");
            }

        }

        async void OnTapped(object sender, EventArgs e)
        {
            if (sender == print)
            {
                await PrintManager.ShowPrintUIAsync();
            }

            else if (sender == pdf)
            {
                await SavePdf(false);
            }

            else if (sender == email)
            {
                string filepath = await SavePdf(true);
                await Navigation.PushAsync(new MailPage(filepath, _destinatario));
                filepath = null;
            }

            else if (sender == share)
            {
                string filepath = await SavePdf(true);
                await Share.RequestAsync(new ShareFileRequest { Title = "Condividi documento", File = new ShareFile(filepath) });
                filepath = null;
            }
        }

        async void OnBackbutton(object sender, object e)
        {
            this.timer.Stop();
            AppManager.Logger.Log(LogLevel.Debug, nameof(StampaPage), "Pre quit");

            if (docnum>0 || docsctring!=null)
            {
                await SavePdf(true);
            }
        }
    }
}
