/*
 * Builds the form in code rather than XAML. Fields are prefilled from the contact's personal
 * address, the attachment's file name as subject, and the FIRMA setting as body. Sender, password,
 * SMTP host, port and the SSL choice are read from AppManager.Impostazioni only when Invia is
 * pressed. Any exception from building or sending is logged and shown, and the page stays open so
 * the user can retry.
 */
using System;
using System.IO;
using MailKit.Net.Smtp;
using MailKit.Security;
using MelleZo.Models;
using MimeKit;
using Xamarin.Forms;

namespace MelleZo.Views
{
    // Writes an email to a contact, with a file attached if given, and sends it through the SMTP server of the settings
    public class MailPage : ContentPage
    {
        /// <summary>
        /// Full path of the file to attach; null or empty means no attachment.
        /// </summary>
        readonly string _allegato;
        readonly Entry _destinatario;
        readonly Entry _oggetto;
        readonly Editor _testo;

        public MailPage(string allegato = null, Contatto email = null)
        {
            _allegato = allegato;
            Title = "Email";

            _destinatario = new Entry { Placeholder = "Destinatario", Text = email?.EmailPersonale, Keyboard = Keyboard.Email };
            // The subject defaults to the attachment's name without its extension, e.g.
            // fattura_12.pdf gives fattura_12.
            _oggetto = new Entry { Placeholder = "Oggetto", Text = allegato != null ? Path.GetFileNameWithoutExtension(allegato) : null };
            _testo = new Editor { Text = AppManager.Impostazioni?.GetImpostazione<string>("FIRMA"), HeightRequest = 200 };
            // The label is hidden when there is no attachment.
            var nomeallegato = new Label { Text = $"Allegato: {Path.GetFileName(allegato ?? "")}", IsVisible = allegato != null };

            var invia = new ToolbarItem { Text = "Invia" };
            invia.Clicked += Invia_Clicked;
            ToolbarItems.Add(invia);

            var stack = new StackLayout { Padding = new Thickness(10) };
            stack.Children.Add(_destinatario);
            stack.Children.Add(_oggetto);
            stack.Children.Add(nomeallegato);
            stack.Children.Add(_testo);
            Content = stack;
        }

        async void Invia_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Unlike the constructor's ?. access, a null Impostazioni here throws and ends up
                // in the catch.
                var impostazioni = AppManager.Impostazioni;
                string mittente = impostazioni.GetImpostazione<string>("EMAIL");
                string password = impostazioni.GetImpostazione<string>("MAILPWD");

                var messaggio = new MimeMessage();
                messaggio.From.Add(MailboxAddress.Parse(mittente));
                // An empty recipient makes Parse throw, which is reported as a failed send.
                messaggio.To.Add(MailboxAddress.Parse(_destinatario.Text ?? ""));
                messaggio.Subject = _oggetto.Text ?? "";
                var corpo = new BodyBuilder { TextBody = _testo.Text ?? "" };
                if (!string.IsNullOrEmpty(_allegato))
                    corpo.Attachments.Add(_allegato);
                messaggio.Body = corpo.ToMessageBody();

                using (var client = new SmtpClient())
                {
                    // With USA_SSL true, SecureSocketOptions.Auto lets MailKit pick SSL or
                    // STARTTLS from the port; with false the connection is unencrypted.
                    await client.ConnectAsync(impostazioni.GetImpostazione<string>("SMTP"), impostazioni.GetImpostazione<int>("SMTP_PORT"),
                        impostazioni.GetImpostazione<bool>("USA_SSL") ? SecureSocketOptions.Auto : SecureSocketOptions.None);
                    // Authentication is skipped when no password is set.
                    if (!string.IsNullOrEmpty(password))
                        await client.AuthenticateAsync(mittente, password);
                    await client.SendAsync(messaggio);
                    // Passing true sends QUIT before closing the connection.
                    await client.DisconnectAsync(true);
                }
                await DisplayAlert("Email", "Email inviata", "Ok");
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                AppManager.Logger.Log(LogLevel.Error, ex);
                await DisplayAlert("Email", $"Invio non riuscito: {ex.Message}", "Ok");
            }
        }
    }
}
