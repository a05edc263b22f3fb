using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Windows.Graphics.Printing;
using Windows.UI.Xaml.Printing;
using Windows.UI.Xaml;
using MelleZo.Models.Documenti;
using MelleZo.Models;
using Windows.UI.Xaml.Media;
using Syncfusion.SfSchedule.XForms;
using Windows.Graphics.Printing.OptionDetails;
using Windows.Foundation;
using Windows.Storage;
using Windows.ApplicationModel.UserDataTasks;
using System.Collections.Immutable;
using Xamarin.Forms;
using Xamarin.Forms.Platform.UWP;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using MelleZo.Services;
using static System.Collections.Specialized.BitVector32;

namespace MelleZo.UWP
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class StampaPage : ContentPage, MelleZo.Services.IStampa
    {
        static PrintManager printMan = null;
        static PrintDocument printDocument = null;
        static IPrintDocumentSource printSource = null;
        static PrintTask printTask = null;
        static Contatto _destinatario = null;
        static List<UIElement> _elementsstoPrint = null;
        static bool landscape = false;
        static uint _numcopie = 1;

        private DispatcherTimer timer = null;

        static string _nomedoc = null;
        static int docnum = 0;
        static List<UIElement> _programma;
        static bool primavolta;
        static bool secondpage;

        static string docsctring = null;

        public StampaPage()
        {
            AppManager.Logger.Log(LogLevel.Debug, "StampaPage", "Enter print");

            InitializeComponent();
            Extensions.AddCommonToolbar(this);
            landscape = false;
            _elementsstoPrint = new List<UIElement>();

            RegisterForPrinting();
        }

        private Windows.UI.Xaml.Controls.StackPanel ll = null;

        private void logo_Toggled(object sender, ToggledEventArgs e)
        {
            if (_elementsstoPrint == null) return;
            if (etichettalbl.Text == "Stampa programma del corso ")
            {
                if (logo.IsToggled)
                {
                    if (_programma == null) return;
                    for (int i = 0; i < _programma.Count; i++)
                    {
                        _elementsstoPrint.Insert((i * 2) + 1, _programma[i]);
                    }
                    _programma = null;
                }
                else
                {
                    _programma = new List<UIElement>();
                    for (int i = 0; i < _elementsstoPrint.Count; i++)
                    {
                        if (i % 2 == 1)
                        {
                            _programma.Add(_elementsstoPrint[i]);
                        }
                    }
                    foreach (var el in _programma) _elementsstoPrint.Remove(el);
                }
            }
            else
            {
                foreach (var el in _elementsstoPrint)
                {
                    var mygrid = el as Windows.UI.Xaml.Controls.Grid;
                    if (landscape)
                    {

                        var mygrid1 = mygrid.Children[0] as Windows.UI.Xaml.Controls.Grid;
                        var mygrid2 = mygrid.Children[1] as Windows.UI.Xaml.Controls.Grid;

                        if (mygrid1 == null || mygrid2 == null) continue;
                        var mygrid1_1 = mygrid1.Children[0] as Windows.UI.Xaml.Controls.Grid;
                        if (mygrid1_1 != null)
                        {
                            var i = mygrid1_1.Children[0] as Windows.UI.Xaml.Controls.Image;
                            if (i != null)
                            {
                                if (logo.IsToggled) i.Visibility = Visibility.Visible;
                                else i.Visibility = Visibility.Collapsed;
                            }
                        }
                        mygrid1_1 = mygrid2.Children[0] as Windows.UI.Xaml.Controls.Grid;
                        if (mygrid1_1 != null)
                        {
                            var i = mygrid1_1.Children[0] as Windows.UI.Xaml.Controls.Image;
                            if (i != null)
                            {
                                if (logo.IsToggled) i.Visibility = Visibility.Visible;
                                else i.Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                    else
                    {
                        var mygrid1 = mygrid.Children[0] as Windows.UI.Xaml.Controls.Grid;
                        if (mygrid1 == null) continue;
                        var i = mygrid1.Children[0] as Windows.UI.Xaml.Controls.Image;
                        if (i != null)
                        {
                            if (logo.IsToggled) i.Visibility = Visibility.Visible;
                            else i.Visibility = Visibility.Collapsed;
                        }
                    }
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (primavolta) return;
            primavolta = true;
            logo.IsToggled = true;
            timer = new DispatcherTimer();
            timer.Tick += Timer_Tick;
            timer.Interval = new TimeSpan(0, 0, 1);
            if (docnum > 0) timer.Start();
            else if (docsctring != null) timer.Start();
            AppManager.Logger.Log(LogLevel.Debug, "StampaPage", "Appearing");
            Mostra();
        }

        private void Mostra()
        {
            Windows.Foundation.Size mysize = new Windows.Foundation.Size(796.8, 1123.2);// A4

            ll = new Windows.UI.Xaml.Controls.StackPanel();
            Windows.UI.Xaml.Media.ScaleTransform scale = new Windows.UI.Xaml.Media.ScaleTransform();
            scale.ScaleX = 3;
            scale.ScaleY = 3;
            if (landscape)
            {
                ll.MaxWidth = 1123.2;
                ll.MinWidth = 1123.2;
                mysize = new Windows.Foundation.Size(1123.2, 796.8);// A4
            }
            else
            {
                ll.MaxWidth = 796.8;
                ll.MinWidth = 796.8;
            }
            ll.HorizontalAlignment = Windows.UI.Xaml.HorizontalAlignment.Center;
            ll.BorderThickness = new Windows.UI.Xaml.Thickness(4, 4, 4, 4);
            ll.BorderBrush = new Windows.UI.Xaml.Media.SolidColorBrush(Windows.UI.Colors.Gray);
            ll.Background = new Windows.UI.Xaml.Media.SolidColorBrush(Windows.UI.Colors.White);
            Windows.UI.Xaml.Media.SolidColorBrush brush2 = new Windows.UI.Xaml.Media.SolidColorBrush(Windows.UI.Colors.LightGray);

            for (int i = 0; i < _elementsstoPrint.Count; i++)
            {
                var item = _elementsstoPrint[i] as Windows.UI.Xaml.Controls.Grid;
                item.Background = ll.Background;
                item.MinHeight = mysize.Height;
                item.MinWidth = mysize.Width;


                ll.Children.Add(_elementsstoPrint[i]);
                if (i < _elementsstoPrint.Count - 1)
                {
                    ll.Children.Add(new Windows.UI.Xaml.Controls.Border
                    {
                        MinHeight = 8,
                        Background = ll.BorderBrush
                    });
                }
            }
            cavolo.Content = new NativeViewWrapper(ll);
        }

        private void Lab_Clicked(object sender, EventArgs e)
        {
            if (_elementsstoPrint == null) return;
            Windows.UI.Xaml.Controls.Grid mygrid1 = _elementsstoPrint[0] as Windows.UI.Xaml.Controls.Grid;
            if (mygrid1 == null) return;
            if (sender == label1)
            {
                var d = mygrid1.Children[0];
                if (d == null) return;
                if (d.Visibility == Windows.UI.Xaml.Visibility.Visible)
                {
                    d.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
                    Colore1 = Xamarin.Forms.Color.Red;
                    OnPropertyChanged(nameof(Colore1));
                }
                else
                {
                    d.Visibility = Windows.UI.Xaml.Visibility.Visible;
                    Colore1 = Xamarin.Forms.Color.Green;
                    OnPropertyChanged(nameof(Colore1));
                }
            }
            else if (sender == label2)
            {
                var d = mygrid1.Children[1];
                if (d == null) return;
                if (d.Visibility == Windows.UI.Xaml.Visibility.Visible)
                {
                    d.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
                    Colore2 = Xamarin.Forms.Color.Red;
                    OnPropertyChanged(nameof(Colore2));
                }
                else
                {
                    d.Visibility = Windows.UI.Xaml.Visibility.Visible;
                    Colore2 = Xamarin.Forms.Color.Green;
                    OnPropertyChanged(nameof(Colore2));
                }
            }
            else if (sender == label3)
            {
                var d = mygrid1.Children[2];
                if (d == null) return;
                if (d.Visibility == Windows.UI.Xaml.Visibility.Visible)
                {
                    d.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
                    Colore3 = Xamarin.Forms.Color.Red;
                    OnPropertyChanged(nameof(Colore3));
                }
                else
                {
                    d.Visibility = Windows.UI.Xaml.Visibility.Visible;
                    Colore3 = Xamarin.Forms.Color.Green;
                    OnPropertyChanged(nameof(Colore3));
                }
            }
            else if (sender == label4)
            {
                var d = mygrid1.Children[3];
                if (d == null) return;
                if (d.Visibility == Windows.UI.Xaml.Visibility.Visible)
                {
                    d.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
                    Colore4 = Xamarin.Forms.Color.Red;
                    OnPropertyChanged(nameof(Colore4));
                }
                else
                {
                    d.Visibility = Windows.UI.Xaml.Visibility.Visible;
                    Colore4 = Xamarin.Forms.Color.Green;
                    OnPropertyChanged(nameof(Colore4));
                }
            }
        }

        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            if (sender == share)
            {
                await Attach();
            }
            else if (sender == print)
            {
                Print();
            }
            else if (sender == email)
            {
                await Attach(false,true);
            }
            else if (sender == pdf)
            {
                string ff = await SavePdf();
                if (!ff.EndsWith(".pdf"))
                    ff += ".pdf";
                await Print(ff);
            }
        }

        private async void Timer_Tick(object sender, object e)
        {
            try
            {
                if (docnum > 0)
                {
                    await StampaOgg(true);
                    landscape = false;
                }
                else if (docsctring != null)
                {
                    await StampaOgg(true);
                    _nomedoc = "Progr";
                    landscape = false;
                    numberofcopies = 1;
                }
                docnum = 0; docsctring = null; _destinatario = null;
                timer.Stop();
                OnPropertyChanged(nameof(Colore1));
                OnPropertyChanged(nameof(Colore2));
                OnPropertyChanged(nameof(Colore3));
                OnPropertyChanged(nameof(Colore4));
            }
            catch (Exception ex)
            {
                AppManager.Logger.LogError("StampaPage", "Exception printing: " + ex.ToString());
                AppManager.SendError(ex);
                timer.Stop();
            }
        }

        public virtual void RegisterForPrinting()
        {
            try
            {
                AppManager.Logger.Log(LogLevel.Debug, "StampaPage", "Enter register for printing");

                printDocument = new PrintDocument();
                printSource = printDocument.DocumentSource;
                printDocument.Paginate += PrintDocument_Paginate;
                printDocument.GetPreviewPage += PrintDocument_GetPreviewPage;
                printDocument.AddPages += PrintDocument_AddPages;

                printMan = PrintManager.GetForCurrentView();
                printMan.PrintTaskRequested += PrintMan_PrintTaskRequested;

                AppManager.Logger.Log(LogLevel.Debug, "StampaPage", "Exit register for printing");
            }
            catch (Exception ex)
            {
                MessagingCenter.Send(ex, "Error");
            }
        }

        private void PrintMan_PrintTaskRequested(PrintManager sender, PrintTaskRequestedEventArgs e)
        {
            printTask = e.Request.CreatePrintTask("MelleZo Printing Job", sourceRequested =>
            {
                PrintTaskSourceRequested(sourceRequested);
            });
            printTask.Previewing += PrintTask_Previewing;
        }

        private void printDetailedOptions_OptionChanged(PrintTaskOptionDetails sender, PrintTaskOptionChangedEventArgs args)
        {
            var optionId = args.OptionId as string;

            if (string.IsNullOrEmpty(optionId))
            {
                return;
            }
            else if (optionId == StandardPrintTaskOptions.CustomPageRanges)
            {
                var pageRangeOption = (PrintPageRangeOptionDetails)sender.Options[optionId];
                ValidatePageRangeOption(pageRangeOption);
            }
        }

        private void ValidatePageRangeOption(PrintPageRangeOptionDetails pageRangeOption)
        {
            var ranges = ((IList<PrintPageRange>)pageRangeOption.Value).ToImmutableList();

            pageRangeOption.WarningText = "";
            pageRangeOption.ErrorText = "";

            // Only validate if there are ranges
            if (ranges.Count > 0)
            {
                lock (_elementsstoPrint)
                {
                    bool needsPagesInWarning = false;
                    foreach (var range in ranges)
                    {
                        if ((range.FirstPageNumber <= _elementsstoPrint.Count) || (range.LastPageNumber <= _elementsstoPrint.Count))
                        {
                            // If at least one range is within number of pages to print, pages that are out of range only impacts a warning message
                            needsPagesInWarning = true;
                            break;
                        }
                    }

                    if (needsPagesInWarning)
                    {
                        foreach (var range in ranges)
                        {
                            if ((range.FirstPageNumber > _elementsstoPrint.Count) || (range.LastPageNumber > _elementsstoPrint.Count))
                            {
                                pageRangeOption.WarningText = "One of the ranges contains pages that are not present in the document";
                                break;
                            }
                        }
                    }
                    else
                    {
                        pageRangeOption.ErrorText = "Those pages are not present in the document";
                    }
                }
            }
        }

        private void PrintTask_Previewing(PrintTask sender, object args)
        {
            if (_numcopie > 1)
            {
                try
                {
                    printTask.Options.NumberOfCopies = _numcopie;
                }
                catch (Exception) { }
            }
        }

        private void PrintDocument_AddPages(object sender, AddPagesEventArgs e)
        {
            for (int i = 0; i < _elementsstoPrint.Count; i++)
            {
                printDocument.AddPage(_elementsstoPrint[i]);
            }
            printDocument.AddPagesComplete();
        }

        private void PrintDocument_GetPreviewPage(object sender, GetPreviewPageEventArgs e)
        {
            try
            {
                AppManager.Logger.Log(LogLevel.Debug, "StampaPage", "GetPreview: page " + e.PageNumber);
                var page = _elementsstoPrint[e.PageNumber - 1];
                printDocument.SetPreviewPage(e.PageNumber, page);
            }
            catch (Exception ex)
            {
                MessagingCenter.Send(ex, "Error");
            }
        }

        private void PrintDocument_Paginate(object sender, PaginateEventArgs e)
        {
            try
            {
                AppManager.Logger.Log(LogLevel.Debug, "StampaPage", "Paginate");
                printDocument.SetPreviewPageCount(_elementsstoPrint.Count, PreviewPageCountType.Final);
            }
            catch (Exception ex)
            {
                MessagingCenter.Send(ex, "Error");
            }
        }

        public Task<bool> Invia(Item item, Contatto destinatario, Page parent)
        {
            throw new NotSupportedException();
        }

        private async Task<string> SavePdf(bool silent = false)
        {
#if false // SavePdf of another version: FileService, FontService, DocumentoUscitaView, SIZES; this version writes the PDF with StampaOgg
            var file = await FileService.SaveTempFile(_nomedoc + ".pdf", async f =>
            {
                var doc = await FileService.GetDocumento(docnum);
                var dvd = new DocumentoUscitaView(doc);

                FontService s = DependencyService.Resolve<FontService>();
                var fonts = s.GetFonts();
                foreach (var el in fonts)
                {
                    s.SetFont(@"\Windows\Fonts\" + el.Value + ".ttf", el.Key);
                }

                int numerocopie = Math.Max(dvd.Copie,0) + 1;
                double lx = SIZES.MA4landscape.X;
                double my = SIZES.MA4landscape.Y;
                var rtoAdd = dvd.StampaMoO(null,lx,my);
                PdfDocument document = null;

                string dd = f.FolderRelativeId as string;
                if (dd != null)
                {
                    if (dd == "GENERIC")
                    {
                        dd = "";
                    }
                    else
                    {
                        string dirnm = $"{FileService.OutputFolder}/{dd}";
                        Directory.CreateDirectory(dirnm);
                        dirnm +="/" + dvd.FileName + ".pdf";
                        using (FileStream fs = new FileStream(dirnm, FileMode.Create, System.IO.FileAccess.Write))
                        {
                            var stream = rtoAdd.SaveToStream(rtoAdd.Kind);
                            stream[0].CopyTo(fs);
                        }
                    }
                }

                if (!silent  || dd == null)
                {
                    document = new PdfDocument();
                    for (int i = 0; i < _elementsstoPrint.Count; i++)
                    {
                        var metafile = s.ConvertToMetafile(_elementsstoPrint[i]);
                        if (metafile != null)
                        {
                            var pd = s.ConvertToPdf(metafile);
                            PdfLoadedDocument ld = new PdfLoadedDocument(pd);
                            document.ImportPageRange(ld, 0, ld.Pages.Count - 1);
                        }
                    }

                    for (int i = 1; i < numerocopie; i++)
                    {
                        for (int x = 0; x < _elementsstoPrint.Count; x++)
                        {
                            var metafile = s.ConvertToMetafile(_elementsstoPrint[x]);
                            if (metafile != null)
                            {
                                var pd = s.ConvertToPdf(metafile);
                                PdfLoadedDocument ld = new PdfLoadedDocument(pd);
                                document.ImportPageRange(ld, 0, ld.Pages.Count - 1);
                            }
                        }
                    }
                    if (!silent) document.Save($"{FileService.OutputFolder}/" + _nomedoc + ".pdf");
                    if(silent)
                    {
                        using (FileStream fs = new FileStream($"{FileService.OutputFolder}/" + _nomedoc + ".pdf", FileMode.Create, System.IO.FileAccess.Write))
                        {
                            document.Save(fs);
                        }
                    }

                    byte[] bback;
                    using (MemoryStream ms = new MemoryStream())
                    {
                        document.Save(ms);
                        document.Close();
                        bback = ms.ToArray();
                    }
                    await Windows.Storage.FileIO.WriteBytesAsync(f, bback);
                }
            });
            return FileService.OutputFolder + "/" + file.FileName;
#else
            return await StampaOgg(silent);
#endif
        }

        async Task<bool> IStampa.Stampa(Item item, Contatto destinatario, Page parent)
        {
            try
            {
                docnum = 0;
                _nomedoc = null;
                _destinatario = destinatario;

                Navigation.InsertPageBefore(this, Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                var nav = parent.Navigation;
                if (nav != null)
                    await Navigation.PopModalAsync();

                _numcopie = 1;
                await Stampa(item, destinatario, parent);

                if (PrintManager.IsSupported() == false)
                {
                    await DisplayAlert("Stampa", "Operazione non Riuscita! NON sembra ad interfaccia stampa supportata", "Ok");
                    PrintFiles();
                    return false;
                }

                await PrintManager.ShowPrintUIAsync();

            }
            catch (Exception ex)
            {
                AppManager.Logger.LogError("StampaPage", "Exception printing: " + ex.ToString());
                AppManager.SendError(ex);
                if (Navigation.NavigationStack.Count > 1)
                    if (Navigation.NavigationStack[Navigation.NavigationStack.Count - 2] == this)
                        await Navigation.PopAsync();

                return false;
            }
            return true;
        }

        public async Task<bool> StampaEtichetta(DocumentoUscita doc, Page parent, int numcopies)
        {
            try
            {
                _destinatario = null;

                Navigation.InsertPageBefore(this, Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                var nav = parent.Navigation;
                if (nav != null)
                    await Navigation.PopModalAsync();
                _nomedoc = null;
                var metafile = UWP.Print.PageToPrint.GetEtichettaSpedizione(doc, new SolidColorBrush(Windows.UI.Colors.Black));
                if (metafile == null) return true;
                _elementsstoPrint = new List<UIElement>();
                _elementsstoPrint.Add(metafile);
                _nomedoc = "Etichetta" + doc.Numero;
                _numcopie = (uint)Math.Max(numcopies,1);
                if (PrintManager.IsSupported() == false)
                {
                    await DisplayAlert("Stampa", "Funzionalità non disponibile su questo dispositivo!", "Ok");
                    return false;
                }
                else
                {
                    await PrintManager.ShowPrintUIAsync();
                    return true;
                }
            }
            catch (Exception ex)
            {
                AppManager.Logger.LogError("StampaPage", "Exception printing: " + ex.ToString());
                AppManager.SendError(ex);
                if (Navigation.NavigationStack.Count > 1)
                    if (Navigation.NavigationStack[Navigation.NavigationStack.Count - 2] == this)
                        await Navigation.PopAsync();

                return false;
            }
        }


        public async Task<bool> Stampa(Lotto lotto, Page parent, int numcopies)
        {
            try
            {
                docnum = 0;

                Navigation.InsertPageBefore(this, Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                var nav = parent.Navigation;
                if (nav != null)
                    await Navigation.PopModalAsync();

                fileb = lotto.BarCode;

                var metafile = UWP.Print.PageToPrint.GetEtichetta(lotto, new SolidColorBrush(Windows.UI.Colors.Black));
                if (metafile == null) return true;
                _elementsstoPrint = new List<UIElement>();
                _elementsstoPrint.Add(metafile);
                _numcopie = (uint)Math.Max(numcopies, 1);
                _nomedoc = "Lotto" + lotto.LottoCode;
                if (PrintManager.IsSupported() == false)
                {
                    await DisplayAlert("Stampa", "Funzionalità non disponibile su questo dispositivo!", "Ok");
                    return false;
                }
                else
                {
                    await PrintManager.ShowPrintUIAsync();
                    return true;
                }
            }
            catch (Exception ex)
            {
                AppManager.Logger.LogError("StampaPage", "Exception printing: " + ex.ToString());
                AppManager.SendError(ex);
                if (Navigation.NavigationStack.Count > 1)
                    if (Navigation.NavigationStack[Navigation.NavigationStack.Count - 2] == this)
                        await Navigation.PopAsync();
                return false;
            }
        }

        public async Task<bool> Stampa(List<Item> list, string titolo, string sottotitolo, Contatto destinatario,  Page parent)
        {
            try
            {
                docnum = 0;
                _nomedoc = null;
                _destinatario = destinatario;

                Navigation.InsertPageBefore(this, Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                var nav = parent.Navigation;
                if (nav != null)
                    await Navigation.PopModalAsync();
                _numcopie = 1;
                await StampaDoc(list, null, titolo, sottotitolo, destinatario, null, parent);
                if (PrintManager.IsSupported() == false)
                {
                    await DisplayAlert("Stampa", "Funzionalità non disponibile su questo dispositivo!", "Ok");
                    return false;
                }
                else
                    await PrintManager.ShowPrintUIAsync();
            }
            catch (Exception ex)
            {
                AppManager.Logger.LogError("StampaPage", "Exception printing: " + ex.ToString());
                AppManager.SendError(ex);
                if (Navigation.NavigationStack.Count > 1)
                    if (Navigation.NavigationStack[Navigation.NavigationStack.Count - 2] == this)
                        await Navigation.PopAsync();
                return false;
            }
            return true;
        }

        public Color Colore1 { get; set; }
        public Color Colore2 { get; set; }
        public Color Colore3 { get; set; }
        public Color Colore4 { get; set; }
    }

}
