/*
 * Turns each element in _elementsstoPrint into one page of a PDF and saves that PDF. Every element
 * is rendered to a bitmap, encoded as TIFF and drawn at the top-left of its own page, which has
 * zero margins and a portrait or landscape size. When silent is true, the PDF goes to the app's
 * local folder under a name taken from docnum, docsctring or _nomedoc, in that order. Otherwise
 * the user picks the target file. The method returns the saved file's path, or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using System.Threading.Tasks;
using MelleZo;
using MelleZo.Services;
using MelleZo.Models;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Windows.UI.Xaml.Media.Imaging;
using Windows.UI.Xaml.Media;
using Windows.ApplicationModel.Core;
using Windows.Media.Capture;
using Windows.UI.Xaml.Shapes;
using Windows.UI.Xaml.Controls;
using Windows.UI.Popups;
using Windows.Storage;
using Windows.Storage.Pickers;
using System.Runtime.InteropServices.WindowsRuntime;
using MelleZo.Models.Documenti;
using MelleZo.Util;
using Windows.Graphics.Printing;
using Windows.UI.Xaml.Printing;
using Windows.Graphics.Imaging;
using Windows.Storage.Streams;
using Windows.Graphics.Display;
using MailKit.Net.Smtp;
using MimeKit;
using MimeKit.IO;
using MailKit;
using System.Security.Authentication;
using Windows.ApplicationModel.Email;
using Windows.Storage.Pickers.Provider;

namespace MelleZo.UWP
{
    public partial class StampaPage : ContentPage, IStampa
    {
        public async Task<String> StampaOgg(bool silent)
        {
            String ret = null;
            try
            {
                // Each element is assumed to be a Grid whose first child is a Grid holding an
                // Image first. That image is made visible so it appears in the rendered bitmap. An
                // element that is not a Grid throws here, and the catch below handles it.
                foreach (var el in _elementsstoPrint)
                {
                    Windows.UI.Xaml.Controls.Grid elm = el as Windows.UI.Xaml.Controls.Grid;
                    Windows.UI.Xaml.Controls.Grid usc = elm.Children[0] as Windows.UI.Xaml.Controls.Grid;
                    if (usc == null)
                        continue;
                    Windows.UI.Xaml.Controls.Image img = usc.Children[0] as Windows.UI.Xaml.Controls.Image;
                    if (img != null)
                        img.Visibility = Windows.UI.Xaml.Visibility.Visible;
                }
                // The logical DPI is only written as the TIFF's resolution. The pixel size comes
                // from the rendered bitmap.
                float DPI = DisplayInformation.GetForCurrentView().LogicalDpi;
                PdfDocument document = new PdfDocument();
                document.PageSettings.Margins.All = 0;
                if (landscape)
                {
                    // Sizes are in PDF points. Landscape swaps the two values, so the page is
                    // 1123.2 wide and 796.8 high.
                    document.PageSettings.Width = (float)1123.2; document.PageSettings.Height = (float)796.80005;
                    
                }
                else
                {
                    document.PageSettings.Height = (float)1123.2; document.PageSettings.Width = (float)796.80005;
                   
                }
                // A single RenderTargetBitmap is reused. Each RenderAsync replaces its content,
                // and the pixels are read at once for that element.
                RenderTargetBitmap bitmap = new RenderTargetBitmap();
                Windows.UI.Xaml.Media.SolidColorBrush background = new Windows.UI.Xaml.Media.SolidColorBrush(Windows.UI.Colors.White);
                for (int i = 0; i < _elementsstoPrint.Count; i++)
                {
                    await bitmap.RenderAsync(_elementsstoPrint[i]);
                    var pixelBuffer = await bitmap.GetPixelsAsync();
                    using (var stream = new InMemoryRandomAccessStream())
                    {
                        // Pixels are encoded as Bgra8 with alpha ignored, so transparent areas
                        // carry no alpha into the image.
                        var encoder = await BitmapEncoder.CreateAsync(BitmapEncoder.TiffEncoderId, stream);
                        encoder.SetPixelData(
                            BitmapPixelFormat.Bgra8,
                            BitmapAlphaMode.Ignore,
                            (uint)bitmap.PixelWidth,
                            (uint)bitmap.PixelHeight,
                            DPI, DPI, pixelBuffer.ToArray());
                        await encoder.FlushAsync();
                        PdfImage image = PdfImage.FromStream(stream.AsStream());
                        PdfPage page = document.Pages.Add();
                        // The image is drawn at 0,0 on a new page, so each element yields exactly
                        // one page, in list order.
                        page.Graphics.DrawImage(image, 0, 0);
                    }

                }
                if (silent)
                {
                    var folder = Windows.Storage.ApplicationData.Current.LocalFolder;
                    // With a positive docnum the file is named from it, for example 42.pdf. It is
                    // written only if no such item exists yet, and an existing file is left as is.
                    // ret stays null, and the page is popped.
                    if (docnum > 0)
                    {
                        var item = await folder.TryGetItemAsync(String.Format("{0}.pdf", docnum));
                        if (item == null)
                        {
                            item = null;
                            StorageFile docFile = await folder.CreateFileAsync(String.Format("{0}.pdf", docnum), CreationCollisionOption.ReplaceExisting);

                            await document.SaveAsync(docFile);
                            docFile = null;
                        }
                        await Navigation.PopAsync();
                    }
                    else if (docsctring != null)
                    {
                        // A non-null docsctring names the file, and any existing file is replaced.
                        // The full path is returned and the page is popped.
                        StorageFile docFile = await folder.CreateFileAsync(String.Format("{0}.pdf", docsctring), CreationCollisionOption.ReplaceExisting);

                        await document.SaveAsync(docFile);
                        ret = docFile.Path;
                        docFile = null;
                        await Navigation.PopAsync();
                    }
                    else
                    {
                        // ret first holds the bare file name, "Documento.pdf" by default. It is
                        // then replaced by the saved file's full path. This branch does not
                        // navigate.
                        if (!String.IsNullOrEmpty(_nomedoc))
                            ret = _nomedoc;
                        else ret = "Documento.pdf";
                        StorageFile docFile = await folder.CreateFileAsync(ret, CreationCollisionOption.ReplaceExisting);

                        await document.SaveAsync(docFile);
                        ret = docFile.Path;
                    }
                }
                else
                {
                    var picker = new FileSavePicker();

                    picker.SuggestedStartLocation = PickerLocationId.DocumentsLibrary;

                    picker.FileTypeChoices.Add("Pdf document", new List<string> { ".pdf" });
                    picker.SuggestedFileName = "Documento";
                    // A cancelled picker yields null, so nothing is saved and null is returned.
                    StorageFile file = await picker.PickSaveFileAsync();
                    if (file != null)
                    {
                        await document.SaveAsync(file);
                        ret = file.Path;
                    }
                }

            }
            catch(Exception err)
            {
                // Any failure is broadcast under the "Error" message key instead of propagating.
                // The method then returns whatever ret held, usually null.
                Xamarin.Forms.MessagingCenter.Send<Exception>(err, "Error");
            }
            return ret;
        }
    }
}
