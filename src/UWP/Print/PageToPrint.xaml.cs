/*
 * Builds a shipping label as a XAML Grid that can be handed to the print pipeline. The label
 * stacks four rows: a centred logo, the sender's details read from the "AZIENDA" setting, a
 * 2-pixel rule in the caller's brush, and the recipient block. The recipient block is rotated a
 * quarter turn so the address reads sideways on the label. The recipient comes from the document's
 * shipment destination when one is set, and otherwise from the customer.
 */
using System;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Documents;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;
using Windows.UI.Xaml.Navigation;
using Windows.UI.Xaml.Printing;
using Windows.Graphics.Printing;
using Windows.Storage;
using Windows.Foundation;
using MelleZo.Models;
using MelleZo.UWP;
using MelleZo.Models.Documenti;
using Task = System.Threading.Tasks.Task;
using Windows.UI;
using Windows.UI.Text;

namespace MelleZo.UWP.Print
{
    public sealed partial class PageToPrint : Page
    {
        public RichTextBlock TextContentBlock { get; set; }

        public PageToPrint()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Returns a new, unparented Grid on each call, so the caller decides where to place or
        /// print it. The colorebold brush is used only for the divider.
        /// </summary>
        internal static Grid GetEtichettaSpedizione(DocumentoUscita doc, Brush colorebold)
        {
            Grid grd = new()
            {
                Padding = new Thickness(10, 10, 10, 10)
            };

            grd.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            grd.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            
            // A throwaway PageToPrint is built only for its BaseUri, so the image path resolves
            // relative to this page's package location.
            BitmapImage logo = new(new Uri(new PageToPrint().BaseUri, "logo_etichetta.png"));
            grd.Children.Add(new Image()
            {
                MaxHeight = 50,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                Source = logo,
                Margin = new Thickness(0, 0, 0, 0)
            });
            // The logo is the first child added, which is why index 0 is used to set its grid
            // position.
            Grid.SetRow((FrameworkElement)grd.Children[0], 0);
            Grid.SetColumn((FrameworkElement)grd.Children[0], 0);
            Grid.SetColumnSpan((FrameworkElement)grd.Children[0], 3);

            grd.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

            // The sender's details are read from settings by key. The null-conditional calls leave
            // the run texts null when no "AZIENDA" entry is returned.
            Fornitore az = AppManager.Impostazioni.GetImpostazione<Fornitore>("AZIENDA");
            Paragraph p = new();
            Run r1 = new() { 
                FontSize = 12,
                Text = az?.Dettaglio1.Replace("NORTHWIND TRADING ", "")
            };
            p.Inlines.Add(r1);
            Run r2 = new()
            {
                FontSize = 12,
                Text = "\r" + az?.Dettaglio2
            };
            p.Inlines.Add(r2);

            RichTextBlock rtb = new()
            {
                HorizontalTextAlignment = TextAlignment.Center
            };
            rtb.Blocks.Add(p);
            grd.Children.Add(rtb);
            Grid.SetRow(rtb, 1);
            Grid.SetColumn(rtb, 0);

            // This fixed 2-pixel row matches the Border's Height, so the rule neither stretches
            // nor clips.
            grd.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(2, GridUnitType.Pixel) });

            Border b = new Border()
            {
                Background = colorebold,
                Height = 2,
                HorizontalAlignment = HorizontalAlignment.Stretch
            };
            grd.Children.Add(b);
            Grid.SetRow(b, 2);
            Grid.SetColumn(b, 0);

            StackPanel sp = new()
            {
                Padding = new Thickness(20, 0, 0, 0),
                Width=500
            };

            TextBlock text = new()
            {
                FontSize = 14,
                Text = "Spett.le:\r"
            };
            sp.Children.Add(text);

            // A shipment destination overrides the customer only when both DatiSpedizione and its
            // Spedizione are present. The same test is repeated for the address and city lines so
            // all three lines come from one source.
            if (doc.DatiSpedizione == null || doc.DatiSpedizione.Spedizione == null)
                text = new TextBlock()
                {
                    FontSize = 26,
                    Text = doc.Cliente.Nome ?? "\r",
                    TextWrapping = TextWrapping.Wrap
                };
            else
                text = new TextBlock()
                {
                    FontSize = 26,
                    Text = doc.DatiSpedizione.Spedizione.Nome ?? "\r",
                    TextWrapping = TextWrapping.Wrap
                };
            // Recipient lines are upper-cased after they are built, so every source field prints
            // in capitals.
            text.Text = text.Text.ToUpper();
            sp.Children.Add(text);

            text = new()
            {
                FontSize = 20,
                TextWrapping = TextWrapping.Wrap
            };
            if (doc.DatiSpedizione == null || doc.DatiSpedizione.Spedizione == null )
                text.Text = "\r"+doc.Cliente.IndirizzoString + "\r";
            else 
                text.Text = "\r"+doc.DatiSpedizione.Spedizione.IndirizzoString + "\r";
            text.Text = text.Text.ToUpper();
            sp.Children.Add(text);

            // Example: CAP "20100", Citta "Milano", Provincia "MI", Paese "Italia" gives "20100
            // MILANO (MI)\rITALIA\r". An empty Provincia drops the parentheses and leaves a
            // trailing space.
            if (doc.DatiSpedizione == null || doc.DatiSpedizione.Spedizione == null)
                text = new()
                {
                    FontSize = 26,
                    TextWrapping = TextWrapping.Wrap,
                    Text = $"{(doc.Cliente.CAP ?? "")} {(doc.Cliente.Citta ?? "")} {(string.IsNullOrEmpty(doc.Cliente.Provincia) ? "" : "(" + doc.Cliente.Provincia + ")")}\r{(doc.Cliente.Paese ?? "")}\r",
                };
            else
                text = new()
                {
                    FontSize = 26,
                    TextWrapping = TextWrapping.Wrap,
                    Text = $"{(doc.DatiSpedizione.Spedizione.CAP ?? "")} {(doc.DatiSpedizione.Spedizione.Citta ?? "")} {(string.IsNullOrEmpty(doc.DatiSpedizione.Spedizione.Provincia) ? "" : "(" + doc.DatiSpedizione.Spedizione.Provincia + ")")}\r{(doc.DatiSpedizione.Spedizione.Paese ?? "")}\r",
                };
            text.Text = text.Text.ToUpper();
            sp.Children.Add(text);

            // A customer's reference text takes priority. Shipment notes are shown only when there
            // is no customer.
            if (doc.Cliente != null)
                text = new()
                {
                    FontSize = 16,
                    Text = doc.RiferimentoString,
                    TextWrapping = TextWrapping.Wrap
                };
            else if (doc.DatiSpedizione != null)
                text = new()
                {
                    FontSize = 16,
                    Text = doc.DatiSpedizione.Annotazioni ?? "",
                    TextWrapping = TextWrapping.Wrap
                };
            sp.Children.Add(text);

            // The parcel count line is added only when shipment data exists.
            if (doc.DatiSpedizione != null)
            {
                text = new()
                {
                    FontSize = 22,
                    Text = "Numero Colli: " + doc.DatiSpedizione?.NumeroColli.ToString("n0"),
                    FontWeight = FontWeights.Bold,
                    HorizontalTextAlignment = TextAlignment.Right
                };
                sp.Children.Add(text);
            }

            // The panel is measured here so that DesiredSize.Height holds a value for the
            // translate offset below. Without this call it would still be zero.
            sp.Measure(new Size(360, 500));
            // The transforms apply in order. Scaling X by 0.8 narrows the panel before the
            // 90-degree clockwise turn about its top-left corner. The turn swings the content to
            // the left of the origin, and the translate shifts it back. Example: a desired height
            // of 400 gives X = 180 + 200 = 380.
            sp.RenderTransform = new TransformGroup()
            {
                Children =
                {
                    new ScaleTransform(){ ScaleX=0.8, ScaleY=1 },
                    new RotateTransform(){ Angle=90 }, // rotates the transformation by 90 degrees.
                    new TranslateTransform(){ X=180 + ((StackPanel)sp).DesiredSize.Height/2, Y=0}
                }
            };

    
            // The recipient row takes all the space left after the three auto and fixed rows.
            // Layout ignores the render transform, so the row is sized from the unrotated panel.
            grd.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            grd.Children.Add(sp);
            Grid.SetRow(sp, 3);
            Grid.SetColumn(sp, 0);


            return grd;
        }
    }
}
