/*
 * Lets the user edit one timeline visit and turns it into an HTML report that can be saved,
 * e-mailed or printed. The constructor stores what AppManager.Timeline.Duplica returns for the
 * passed visit in Item and makes the page its own binding source, so the XAML controls read and
 * write Item's fields. Save checks the visit date against the visit's contract, then hands Item to
 * MessagingCenter subscribers before closing the page. Send and Print each build the same report
 * from Item, its contract and its Haccp checklist, then pass it to an SMTP server or to the
 * platform IStampa service. Send reports its failures by sending the exception on the "Error"
 * channel, and this page does not show them itself.
 */
#pragma warning disable CS1591

namespace MelleZo.Views.GARVEVEX {
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Text;
    using MailKit.Net.Smtp;
    using MimeKit;
    using Newtonsoft.Json;
    using Syncfusion.SfSchedule.XForms;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using MelleZo;
    using MelleZo.Models;
    using MelleZo.Services;
    using MelleZo.ViewModels;
    
    
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Views\\GARVEVEX\\NewTimelinePage.xaml")]
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class NewTimelinePage : global::Xamarin.Forms.ContentPage {
        
        /// <summary>
        /// True when the visit passed to the constructor had a null or empty Id. Save uses it to
        /// choose between announcing an addition and announcing an edit. It is set once in the
        /// constructor and never changed.
        /// </summary>
        private bool nuovo;
        
        /// <summary>
        /// Grid row that is visible only on administrative workstations. The constructor collapses
        /// it to zero height on every other workstation type.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private Xamarin.Forms.RowDefinition admin_riga;
        
        /// <summary>
        /// Switch for the "suitable" verdict, paired with NonIdoneo. After either switch is
        /// toggled, the two handlers below leave the pair holding opposite values.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private Xamarin.Forms.Switch Idoneo;
        
        /// <summary>
        /// Counterpart of Idoneo. The two Toggled handlers keep it opposite to Idoneo.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private Xamarin.Forms.Switch NonIdoneo;
        
        /// <summary>
        /// The visit being edited. It is also the path through which bindings reach the visit's
        /// data, because the page is its own BindingContext. Save sends this object, not the one
        /// given to the constructor.
        /// </summary>
        public TimelineVisit Item { get; set; }
        
        /// <summary>
        /// The item must not be null, because its Id is read directly when nuovo is set.
        /// </summary>
        public NewTimelinePage(TimelineVisit item) {
            this.InitializeComponent();
            // Item comes from Duplica, while nuovo is read from the caller's item. So the
            // new-or-edit choice follows the caller's object even though the page edits Item.
            this.Item = AppManager.Timeline.Duplica(item);
            this.nuovo = string.IsNullOrEmpty(item.Id);
            this.Title = "Visita";
            // Bindings in the XAML resolve against the page itself, so they reach the visit's
            // fields through the Item property.
            this.BindingContext = this;
            // Every workstation type other than Amministrativa hides the admin row. A GridLength
            // of 0 gives the row zero height, so its controls stay on the page but take no space.
            if ((AppManager.Postazione != TipoPostazione.Amministrativa)) {
                this.admin_riga.Height = new Xamarin.Forms.GridLength(0);
            }
        }
        
        /// <summary>
        /// Toolbar handler for saving. Because it is async void, any exception thrown after an
        /// await goes to the synchronization context, not to a caller.
        /// </summary>
        private async void Save_Clicked(object sender, System.EventArgs e) {
            Xamarin.Forms.ToolbarItem toolbar = (sender as Xamarin.Forms.ToolbarItem);
            // Only a toolbar item whose text is exactly "Salva" triggers the save. Any other item
            // wired to this handler does nothing.
            if ((toolbar.Text == "Salva")) {
                // The contract is looked up by the visit's ContractId. If no contract is found,
                // the date range check is skipped and the save goes ahead.
                MelleZo.Models.Documenti.Contratto contratto = AppManager.Contratti.GetItem(this.Item.ContractId);
                if ((contratto != null)) {
                    // Both bounds are inclusive, and the full DateTime values are compared.
                    // Example: with a contract dated 1 January that expires 31 December, a visit
                    // on 31 December passes, but one on 1 January of the next year raises the
                    // alert.
                    if (((this.Item.Data < contratto.Data) 
                                || (this.Item.Data > contratto.DataScadenza))) {
                        // Both dates are shown with the culture's short-date pattern {0:d}.
                        // Returning here leaves the page open so the user can correct the date
                        // without losing other edits.
                        await this.DisplayAlert("Data fuori contratto", string.Format("La data deve cadere nell\'intervallo di validità del controtto, cioè tra il {0:d} e il {1:d}", contratto.Data, contratto.DataScadenza), "OK");
                        return;
                    }
                }
                // Subscribers registered for TimelineVisit under "AddTimelineVisit" or
                // "EditTimelineVisit" receive Item. Send delivers it before the navigation pop
                // below runs.
                if (this.nuovo) {
                    Xamarin.Forms.MessagingCenter.Send(this.Item, "AddTimelineVisit");
                }
                else {
                    Xamarin.Forms.MessagingCenter.Send(this.Item, "EditTimelineVisit");
                }
                // The page closes only after a save that passed the date check. An out-of-range
                // date returned earlier.
                await this.Navigation.PopAsync();
            }
        }
        
        /// <summary>
        /// Sets NonIdoneo to the opposite of Idoneo. That change raises NonIdoneo's own Toggled,
        /// which sets Idoneo to the value it already holds, so no further Toggled follows and the
        /// pair settles after one round. Example: turning Idoneo on sets NonIdoneo to false, whose
        /// handler writes true back to Idoneo, which is unchanged.
        /// </summary>
        private void Idoneo_Toggled(object sendere, Xamarin.Forms.ToggledEventArgs e) {
            this.NonIdoneo.IsToggled = !(e.Value);
        }
        
        /// <summary>
        /// Mirror of Idoneo_Toggled with the roles swapped. The same single round of events makes
        /// the two switches settle.
        /// </summary>
        private void NonIdoneo_Toggled(object sendere, Xamarin.Forms.ToggledEventArgs e) {
            this.Idoneo.IsToggled = !(e.Value);
        }
        
        /// <summary>
        /// Builds the HTML report and e-mails it. The steps run in this order: build the markup,
        /// check the contract, validate both addresses, then connect, authenticate, send and
        /// disconnect on the SMTP client.
        /// </summary>
        private async void Send_Clicked(object sender, System.EventArgs e) {
            StringBuilder dati = new StringBuilder();
            MelleZo.Models.Documenti.Contratto contratto = AppManager.Contratti.GetItem(this.Item.ContractId);
            // The markup is built only when the visit's contract exists. Without a contract the
            // builder stays empty, and the contract check further down ends the handler.
            if ((contratto != null)) {
                // The report opens with the client's Text and Description, the visit date in short
                // form, and the visit's Title and Text. The values go into the markup as they are.
                string header = string.Format(@"<html><head><title>Report Visita {0}</title ></head><body><H2>{0}<H2><p>{1}</p><H3>Visita effettuata il {2}<H3><H2>{3}</H2><H3>{4}</H3>", contratto.Cliente.Text, contratto.Cliente.Description, this.Item.Data.ToShortDateString(), this.Item.Title, this.Item.Text);
                dati.Append(header);
                // Effettuata is shown as a green "Si" or a red "No", the same colouring Valore
                // uses for a non-null answer.
                header = string.Format("<H3>Effettuato: <strong>{0}</strong></h3>", (this.Item.Effettuata ? "<span style=\'color:green;\'>Si</span>" : "<span style=\'color:red;\'>No</span>"));
                dati.Append(header);
                // HccpVisible decides whether the ten-section checklist appears. When it is false,
                // the report goes straight from the done line to the general note.
                if (this.Item.HccpVisible) {
                    // nota is the shared template for a paragraph with a label and a bold value.
                    // Every checklist row uses it, and {1} receives either a raw value or the
                    // coloured span from Valore.
                    string nota = "<p>{0}: <strong>{1}</strong></p>";
                    dati.Append("<H3>1. FORMAZIONE DEL PERSONALE</H3>");
                    // Addetti and InFormazione are formatted directly rather than through Valore.
                    // They therefore print in their own string form instead of as Si, No or Non
                    // applicabile.
                    header = string.Format(nota, "N. Addetti", this.Item.Haccp.Addetti);
                    dati.Append(header);
                    header = string.Format(nota, "Corsi di form. del personale", this.Item.Haccp.InFormazione);
                    dati.Append(header);
                    // Each section's free-text note is added only when it is non-empty. A section
                    // with no remarks shows just its rows and the separator.
                    if (!(string.IsNullOrEmpty(this.Item.Haccp.NotePersonale))) {
                        header = string.Format("<p><strong>Note</strong>:{0}</p>", this.Item.Haccp.NotePersonale);
                        dati.Append(header);
                    }
                    // The underscore paragraph marks the end of a section. Every section from 1 to
                    // 10 closes with one.
                    dati.Append("<p>_________________________________________</p>");
                    dati.Append("<H3>2. CONTROLLI SU DITTE FORNITRICI</H3>");
                    // Valore maps each nullable answer as follows: true gives a green Si, false a
                    // red No, and null "Non applicabile".
                    header = string.Format(nota, "Esistenza di elenco delle ditte fornitrici", this.Valore(this.Item.Haccp.ElencoDitte));
                    dati.Append(header);
                    header = string.Format(nota, "Presenza autocertificazioni ditte fornitrici", this.Valore(this.Item.Haccp.Autocertificazioni));
                    dati.Append(header);
                    if (!(string.IsNullOrEmpty(this.Item.Haccp.NoteDitte))) {
                        header = string.Format("<p><strong>Note</strong>:{0}</p>", this.Item.Haccp.NoteDitte);
                        dati.Append(header);
                    }
                    dati.Append("<p>_________________________________________</p>");
                    dati.Append("<H3>3. STOCCAGGIO</H3>");
                    header = string.Format(nota, "Presenza di dispensa", this.Valore(this.Item.Haccp.Dispensa));
                    dati.Append(header);
                    header = string.Format(nota, "Assenza di alimenti a diretto contatto con il pavimento", this.Valore(this.Item.Haccp.Pavimento));
                    dati.Append(header);
                    header = string.Format(nota, "Rotazione di magazzino", this.Valore(this.Item.Haccp.Magazzino));
                    dati.Append(header);
                    if (!(string.IsNullOrEmpty(this.Item.Haccp.NoteStoccaggio))) {
                        header = string.Format("<p><strong>Note</strong>:{0}</p>", this.Item.Haccp.NoteStoccaggio);
                        dati.Append(header);
                    }
                    dati.Append("<p>_________________________________________</p>");
                    dati.Append("<H3>4. GESTIONE CELLE FRIGORIFERE / FRIGORIFERI / CONGELATORI</H3>");
                    header = string.Format(nota, "Buone condizioni igieniche delle attrezzature refrigeranti", this.Valore(this.Item.Haccp.Attrezzature));
                    dati.Append(header);
                    header = string.Format(nota, "Separazione tra i diversi tipi di alimenti", this.Valore(this.Item.Haccp.Separazione));
                    dati.Append(header);
                    header = string.Format(nota, "Alimenti ben coperti o chiusi in contenitori", this.Valore(this.Item.Haccp.Contenitori));
                    dati.Append(header);
                    if (!(string.IsNullOrEmpty(this.Item.Haccp.NoteFrigo))) {
                        header = string.Format("<p><strong>Note</strong>:{0}</p>", this.Item.Haccp.NoteFrigo);
                        dati.Append(header);
                    }
                    dati.Append("<p>_________________________________________</p>");
                    dati.Append("<H3>5. PULIZIA ED IGIENE DELLE ATTREZZATURE E DEI LOCALI</H3>");
                    // Section 5 has five rows, each rendered through Valore like the rows above.
                    header = string.Format(nota, "Stato igienico idoneo dei locali di lavorazione", this.Valore(this.Item.Haccp.Lavorazione));
                    dati.Append(header);
                    header = string.Format(nota, "Stato igienico idoneo dei locali di cottura", this.Valore(this.Item.Haccp.Cottura));
                    dati.Append(header);
                    header = string.Format(nota, "Stato igienico idoneo dei locali di lavaggio", this.Valore(this.Item.Haccp.Lavaggio));
                    dati.Append(header);
                    header = string.Format(nota, "Stato igienico idoneo dei locali di somministrazione", this.Valore(this.Item.Haccp.Somministrazione));
                    dati.Append(header);
                    header = string.Format(nota, "Sono presenti le schede tecniche di prodotti utilizzati per la pulizia e disinfezione", this.Valore(this.Item.Haccp.Prodotti));
                    dati.Append(header);
                    if (!(string.IsNullOrEmpty(this.Item.Haccp.NoteLocali))) {
                        header = string.Format("<p><strong>Note</strong>:{0}</p>", this.Item.Haccp.NoteLocali);
                        dati.Append(header);
                    }
                    dati.Append("<p>_________________________________________</p>");
                    dati.Append("<H3>6. IGIENE DEL PERSONALE</H3>");
                    header = string.Format(nota, "Stato igienico del personale idoneo", this.Valore(this.Item.Haccp.Personale));
                    dati.Append(header);
                    header = string.Format(nota, "Rispetto delle norme igieniche (mani, unghie, capelli, ferite, ecc.) descritte nel manuale di HACCP", this.Valore(this.Item.Haccp.Norme));
                    dati.Append(header);
                    header = string.Format(nota, "Divisa di colore chiaro e pulita", this.Valore(this.Item.Haccp.Divise));
                    dati.Append(header);
                    if (!(string.IsNullOrEmpty(this.Item.Haccp.NoteIgienePersonale))) {
                        header = string.Format("<p><strong>Note</strong>:{0}</p>", this.Item.Haccp.NoteIgienePersonale);
                        dati.Append(header);
                    }
                    dati.Append("<p>_________________________________________</p>");
                    dati.Append("<H3>7. DISINFESTAZIONE</H3>");
                    header = string.Format(nota, "Monitoraggio di parassiti con impiego di trappole adesive", this.Valore(this.Item.Haccp.Trappole));
                    dati.Append(header);
                    header = string.Format(nota, "Presenza di planimetria riportante la dislocazione delle esche o trappole", this.Valore(this.Item.Haccp.Planimetria));
                    dati.Append(header);
                    header = string.Format(nota, "Esecuzione periodica di trattamenti con prodotti chimici", this.Valore(this.Item.Haccp.Periodico));
                    dati.Append(header);
                    header = string.Format(nota, "Sono presenti le schede di tutti i prodotti utilizzati", this.Valore(this.Item.Haccp.Schede));
                    dati.Append(header);
                    if (!(string.IsNullOrEmpty(this.Item.Haccp.NoteDisifestazione))) {
                        header = string.Format("<p><strong>Note</strong>:{0}</p>", this.Item.Haccp.NoteDisifestazione);
                        dati.Append(header);
                    }
                    dati.Append("<p>_________________________________________</p>");
                    dati.Append("<H3>8. VERIFICA COMPILAZIONE DELLE SCHEDE DI REGISTRAZIONE</H3>");
                    // Section 8 has six register checks, each rendered through Valore.
                    header = string.Format(nota, "Compilazione scheda di RICEVIMENTO MERCI", this.Valore(this.Item.Haccp.SchedaMerci));
                    dati.Append(header);
                    header = string.Format(nota, "Compilazione scheda di REGISTRAZIONE TEMPERATURE", this.Valore(this.Item.Haccp.SchedaTemperatura));
                    dati.Append(header);
                    header = string.Format(nota, "Compilazione scheda di SANIFICAZIONE", this.Valore(this.Item.Haccp.SchedaSanificazione));
                    dati.Append(header);
                    header = string.Format(nota, "Compilazione scheda di RIFIUTO MERCI", this.Valore(this.Item.Haccp.SchedaRifiuto));
                    dati.Append(header);
                    header = string.Format(nota, "Compilazione scheda di NON CONFORMITA\'", this.Valore(this.Item.Haccp.SchedaNonConforme));
                    dati.Append(header);
                    header = string.Format(nota, "Compilazione scheda di MONITORAGGIO", this.Valore(this.Item.Haccp.SchedaMonitoraggio));
                    dati.Append(header);
                    if (!(string.IsNullOrEmpty(this.Item.Haccp.NoteSchede))) {
                        header = string.Format("<p><strong>Note</strong>:{0}</p>", this.Item.Haccp.NoteSchede);
                        dati.Append(header);
                    }
                    dati.Append("<p>_________________________________________</p>");
                    dati.Append("<H3>9. DICHIARAZIONI AL CONSUMATORE</H3>");
                    header = string.Format(nota, "Presenza di un libro degli ingredienti", this.Valore(this.Item.Haccp.Ingredienti));
                    dati.Append(header);
                    header = string.Format(nota, "Assegnazione di un numero di lotto per i prodotti di propria produzione", this.Valore(this.Item.Haccp.Lotto));
                    dati.Append(header);
                    if (!(string.IsNullOrEmpty(this.Item.Haccp.NoteLotto))) {
                        header = string.Format("<p><strong>Note</strong>:{0}</p>", this.Item.Haccp.NoteLotto);
                        dati.Append(header);
                    }
                    dati.Append("<p>_________________________________________</p>");
                    dati.Append("<H3>10. VARIAZIONI</H3>");
                    // In the e-mailed report Variazioni also goes through Valore, so a recorded
                    // change appears as a green Si. The printed report colours this row the other
                    // way.
                    header = string.Format(nota, "Sono avvenute variazioni (Lavorazioni, macchinari, locali etc)", this.Valore(this.Item.Haccp.Variazioni));
                    dati.Append(header);
                    if (!(string.IsNullOrEmpty(this.Item.Haccp.NoteVariazioni))) {
                        header = string.Format("<p><strong>Note</strong>:{0}</p>", this.Item.Haccp.NoteVariazioni);
                        dati.Append(header);
                    }
                    dati.Append("<p>_________________________________________</p>");
                    // The final verdict reads Haccp.Idoneo as a plain bool: true prints IDONEO and
                    // false prints NON IDONEO, with no not-applicable case.
                    dati.Append("<div style=\'text-align:center;\'><H2>VALUTAZIONE COMPLESSIVA</H2></div>");
                    header = string.Format(nota, "<b>A fronte della verifica effettuata, il Piano di Autocontrollo seguito dal presente esercizio è da ritenersi </b>", (this.Item.Haccp.Idoneo ? "IDONEO" : "NON IDONEO"));
                    dati.Append(header);
                }
                // The general note and the closing body and html tags are added whether or not the
                // checklist was included. A null Note formats as an empty string.
                header = string.Format("<p><strong>Note</strong>:{0}</p></body></html>", this.Item.Note);
                dati.Append(header);
            }
            // The recipient is a fixed literal. It still goes through the same pattern check as
            // the sender below.
            string emailDestinatario = "commerciale@studio.example";
            // This check runs after the markup block, which was already skipped for the same
            // reason. A missing contract is reported on "Error" and nothing is sent.
            if ((contratto == null)) {
                MessagingCenter.Send(new Exception("Contratto della visita non trovato!"), "Error");
                return;
            }
            // The subject uses the client's Nome, while the report header uses its Text and
            // Description.
            string subject = string.Format("Report visita effettuata in data {0} presso {1}", this.Item.Data.ToShortDateString(), contratto.Cliente.Nome);
            string message = dati.ToString();
            // The address must be a local part followed by @ and a domain. The local part is
            // either quoted, or made of letters, digits and allowed symbols with no two dots in a
            // row, ending in a letter or digit. The domain is either a bracketed dotted group of
            // four numbers, or dot-separated labels whose last label is 2 to 24 letters, digits or
            // hyphens, starting and ending with a letter or digit.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("^(?(\")(\".+?(?<!\\\\)\"@)|(([0-9a-z]((\\.(?!\\.))|[-!#\\$%&\'\\*\\+/=\\?\\^`\\{\\}\\|~\\w])*)(?<=[" +
                        "0-9a-z])@))(?(\\[)(\\[(\\d{1,3}\\.){3}\\d{1,3}\\])|(([0-9a-z][-\\w]*[0-9a-z]*\\.)+[a-z" +
                        "0-9][\\-a-z0-9]{0,22}[a-z0-9]))$");
            // From here on, any exception from reading settings, validating addresses or talking
            // to the SMTP server is caught and forwarded to "Error".
            try {
                // Regex.IsMatch throws ArgumentNullException on null input. So if the EMAIL
                // setting comes back null, the catch reports that exception instead of the
                // invalid-sender message.
                string emailSorgente = AppManager.Impostazioni.GetImpostazione<string>("EMAIL");
                if ( !(regex.IsMatch(emailSorgente))) {
                    MessagingCenter.Send(new Exception("Indirizzo mail del mittente non valido!"), "Error");
                    return;
                }
                if (!(regex.IsMatch(emailDestinatario))) {
                    MessagingCenter.Send(new Exception("Indirizzo mail del destinantario non valido!"), "Error");
                    return;
                }
                // The report markup becomes the body, and IsBodyHtml marks it as HTML so mail
                // clients render the tags. Further down, this System.Net.Mail message is cast to
                // MimeKit.MimeMessage through MimeKit's explicit conversion, so that MailKit's
                // client can send it.
                string emailTo = emailDestinatario;
                System.Net.Mail.MailMessage mail = new System.Net.Mail.MailMessage(emailSorgente, emailTo, subject, message);
                mail.IsBodyHtml = true;
                // Client
                using (var client = new SmtpClient()) {
                    // Host, password, SSL flag and port all come from the settings store. The
                    // sender address in EMAIL also serves as the SMTP login name.
                    var smtpServer = AppManager.Impostazioni.GetImpostazione<string>("SMTP");
                    var pwd = AppManager.Impostazioni.GetImpostazione<string>("MAILPWD");
                    var ssl = AppManager.Impostazioni.GetImpostazione<bool>("USA_SSL");
                    var port = AppManager.Impostazioni.GetImpostazione<int>("SMTP_PORT");
                    // With MailKit's ConnectAsync(host, port, bool), true wraps the connection in
                    // SSL from the start. False lets MailKit switch to STARTTLS when the server
                    // offers it.
                    await client.ConnectAsync(smtpServer, port, ssl);
                    // Una volta connessi procediamo all'autenticazione
                    await client.AuthenticateAsync(emailSorgente, pwd);
                    // Invio messaggio al server
                    await client.SendAsync((MimeKit.MimeMessage)mail);
                    // Disconnetto dal server
                    await client.DisconnectAsync(true);
                    // The confirmation appears only after the whole sequence has succeeded. It is
                    // still inside the using block, so the client is disposed after the user
                    // dismisses the alert.
                    await this.DisplayAlert("Invio posta elettronica", "Il messaggio di posta è stato inviato al server!", "OK");
                }
            }
            catch (Exception exc) {
                // The exception itself is the message. Whatever subscribes to "Error" decides how
                // to present it.
                MessagingCenter.Send(exc, "Error");
            }
        }
        
        /// <summary>
        /// Renders one checklist answer in one of three states. Null means not applicable and is
        /// kept apart from false, which shows as a red No.
        /// </summary>
        private string Valore(bool? val) {
            if ((val == null)) {
                return "<span>Non applicabile</span>";
            }
            else {
                if (val.Value) {
                    return "<span style=\'color:green;\'>Si</span>";
                }
                else {
                    return "<span style=\'color:red;\'>No</span>";
                }
            }
        }
        
        /// <summary>
        /// Builds the same report as Send_Clicked and passes it to the platform print service
        /// instead of e-mail. It differs from Send_Clicked in the compact body style and the
        /// colouring of Variazioni, and it does nothing at all when the contract is missing.
        /// </summary>
        private async void Print_Clicked(object sender, System.EventArgs e) {
            StringBuilder dati = new StringBuilder();
            MelleZo.Models.Documenti.Contratto contratto = AppManager.Contratti.GetItem(this.Item.ContractId);
            if ((contratto != null)) {
                // The body style sets the font size to 0.6em and the line height to 0.5em, which
                // shrinks the text for printing. Otherwise the header matches the e-mail version.
                string header = string.Format(@"<html><head><title>Report Visita {0}</title ></head><body style='font-Size:0.6em;line-height:0.5em'><H2>{0}<H2><p>{1}</p><H3>Visita effettuata il {2}<H3><H2>{3}</H2><H3>{4}</H3>", contratto.Cliente.Text, contratto.Cliente.Description, this.Item.Data.ToShortDateString(), this.Item.Title, this.Item.Text);
                dati.Append(header);
                header = string.Format("<H3>Effettuato: <strong>{0}</strong></h3>", (this.Item.Effettuata ? "<span style=\'color:green;\'>Si</span>" : "<span style=\'color:red;\'>No</span>"));
                dati.Append(header);
                // The checklist sections below repeat the ones in Send_Clicked, row for row.
                if (this.Item.HccpVisible) {
                    string nota = "<p>{0}: <strong>{1}</strong></p>";
                    dati.Append("<H3>1. FORMAZIONE DEL PERSONALE</H3>");
                    header = string.Format(nota, "N. Addetti", this.Item.Haccp.Addetti);
                    dati.Append(header);
                    header = string.Format(nota, "Corsi di form. del personale", this.Item.Haccp.InFormazione);
                    dati.Append(header);
                    if (!(string.IsNullOrEmpty(this.Item.Haccp.NotePersonale))) {
                        header = string.Format("<p><strong>Note</strong>:{0}</p>", this.Item.Haccp.NotePersonale);
                        dati.Append(header);
                    }
                    dati.Append("<p>_________________________________________</p>");
                    dati.Append("<H3>2. CONTROLLI SU DITTE FORNITRICI</H3>");
                    header = string.Format(nota, "Esistenza di elenco delle ditte fornitrici", this.Valore(this.Item.Haccp.ElencoDitte));
                    dati.Append(header);
                    header = string.Format(nota, "Presenza autocertificazioni ditte fornitrici", this.Valore(this.Item.Haccp.Autocertificazioni));
                    dati.Append(header);
                    if (!(string.IsNullOrEmpty(this.Item.Haccp.NoteDitte))) {
                        header = string.Format("<p><strong>Note</strong>:{0}</p>", this.Item.Haccp.NoteDitte);
                        dati.Append(header);
                    }
                    dati.Append("<p>_________________________________________</p>");
                    dati.Append("<H3>3. STOCCAGGIO</H3>");
                    header = string.Format(nota, "Presenza di dispensa", this.Valore(this.Item.Haccp.Dispensa));
                    dati.Append(header);
                    header = string.Format(nota, "Assenza di alimenti a diretto contatto con il pavimento", this.Valore(this.Item.Haccp.Pavimento));
                    dati.Append(header);
                    header = string.Format(nota, "Rotazione di magazzino", this.Valore(this.Item.Haccp.Magazzino));
                    dati.Append(header);
                    if (!(string.IsNullOrEmpty(this.Item.Haccp.NoteStoccaggio))) {
                        header = string.Format("<p><strong>Note</strong>:{0}</p>", this.Item.Haccp.NoteStoccaggio);
                        dati.Append(header);
                    }
                    dati.Append("<p>_________________________________________</p>");
                    dati.Append("<H3>4. GESTIONE CELLE FRIGORIFERE / FRIGORIFERI / CONGELATORI</H3>");
                    header = string.Format(nota, "Buone condizioni igieniche delle attrezzature refrigeranti", this.Valore(this.Item.Haccp.Attrezzature));
                    dati.Append(header);
                    header = string.Format(nota, "Separazione tra i diversi tipi di alimenti", this.Valore(this.Item.Haccp.Separazione));
                    dati.Append(header);
                    header = string.Format(nota, "Alimenti ben coperti o chiusi in contenitori", this.Valore(this.Item.Haccp.Contenitori));
                    dati.Append(header);
                    if (!(string.IsNullOrEmpty(this.Item.Haccp.NoteFrigo))) {
                        header = string.Format("<p><strong>Note</strong>:{0}</p>", this.Item.Haccp.NoteFrigo);
                        dati.Append(header);
                    }
                    dati.Append("<p>_________________________________________</p>");
                    dati.Append("<H3>5. PULIZIA ED IGIENE DELLE ATTREZZATURE E DEI LOCALI</H3>");
                    header = string.Format(nota, "Stato igienico idoneo dei locali di lavorazione", this.Valore(this.Item.Haccp.Lavorazione));
                    dati.Append(header);
                    header = string.Format(nota, "Stato igienico idoneo dei locali di cottura", this.Valore(this.Item.Haccp.Cottura));
                    dati.Append(header);
                    header = string.Format(nota, "Stato igienico idoneo dei locali di lavaggio", this.Valore(this.Item.Haccp.Lavaggio));
                    dati.Append(header);
                    header = string.Format(nota, "Stato igienico idoneo dei locali di somministrazione", this.Valore(this.Item.Haccp.Somministrazione));
                    dati.Append(header);
                    header = string.Format(nota, "Sono presenti le schede tecniche di prodotti utilizzati per la pulizia e disinfezione", this.Valore(this.Item.Haccp.Prodotti));
                    dati.Append(header);
                    if (!(string.IsNullOrEmpty(this.Item.Haccp.NoteLocali))) {
                        header = string.Format("<p><strong>Note</strong>:{0}</p>", this.Item.Haccp.NoteLocali);
                        dati.Append(header);
                    }
                    dati.Append("<p>_________________________________________</p>");
                    dati.Append("<H3>6. IGIENE DEL PERSONALE</H3>");
                    header = string.Format(nota, "Stato igienico del personale idoneo", this.Valore(this.Item.Haccp.Personale));
                    dati.Append(header);
                    header = string.Format(nota, "Rispetto delle norme igieniche (mani, unghie, capelli, ferite, ecc.) descritte nel manuale di HACCP", this.Valore(this.Item.Haccp.Norme));
                    dati.Append(header);
                    header = string.Format(nota, "Divisa di colore chiaro e pulita", this.Valore(this.Item.Haccp.Divise));
                    dati.Append(header);
                    if (!(string.IsNullOrEmpty(this.Item.Haccp.NoteIgienePersonale))) {
                        header = string.Format("<p><strong>Note</strong>:{0}</p>", this.Item.Haccp.NoteIgienePersonale);
                        dati.Append(header);
                    }
                    dati.Append("<p>_________________________________________</p>");
                    dati.Append("<H3>7. DISINFESTAZIONE</H3>");
                    header = string.Format(nota, "Monitoraggio di parassiti con impiego di trappole adesive", this.Valore(this.Item.Haccp.Trappole));
                    dati.Append(header);
                    header = string.Format(nota, "Presenza di planimetria riportante la dislocazione delle esche o trappole", this.Valore(this.Item.Haccp.Planimetria));
                    dati.Append(header);
                    header = string.Format(nota, "Esecuzione periodica di trattamenti con prodotti chimici", this.Valore(this.Item.Haccp.Periodico));
                    dati.Append(header);
                    header = string.Format(nota, "Sono presenti le schede di tutti i prodotti utilizzati", this.Valore(this.Item.Haccp.Schede));
                    dati.Append(header);
                    if (!(string.IsNullOrEmpty(this.Item.Haccp.NoteDisifestazione))) {
                        header = string.Format("<p><strong>Note</strong>:{0}</p>", this.Item.Haccp.NoteDisifestazione);
                        dati.Append(header);
                    }
                    dati.Append("<p>_________________________________________</p>");
                    dati.Append("<H3>8. VERIFICA COMPILAZIONE DELLE SCHEDE DI REGISTRAZIONE</H3>");
                    header = string.Format(nota, "Compilazione scheda di RICEVIMENTO MERCI", this.Valore(this.Item.Haccp.SchedaMerci));
                    dati.Append(header);
                    header = string.Format(nota, "Compilazione scheda di REGISTRAZIONE TEMPERATURE", this.Valore(this.Item.Haccp.SchedaTemperatura));
                    dati.Append(header);
                    header = string.Format(nota, "Compilazione scheda di SANIFICAZIONE", this.Valore(this.Item.Haccp.SchedaSanificazione));
                    dati.Append(header);
                    header = string.Format(nota, "Compilazione scheda di RIFIUTO MERCI", this.Valore(this.Item.Haccp.SchedaRifiuto));
                    dati.Append(header);
                    header = string.Format(nota, "Compilazione scheda di NON CONFORMITA\'", this.Valore(this.Item.Haccp.SchedaNonConforme));
                    dati.Append(header);
                    header = string.Format(nota, "Compilazione scheda di MONITORAGGIO", this.Valore(this.Item.Haccp.SchedaMonitoraggio));
                    dati.Append(header);
                    if (!(string.IsNullOrEmpty(this.Item.Haccp.NoteSchede))) {
                        header = string.Format("<p><strong>Note</strong>:{0}</p>", this.Item.Haccp.NoteSchede);
                        dati.Append(header);
                    }
                    dati.Append("<p>_________________________________________</p>");
                    dati.Append("<H3>9. DICHIARAZIONI AL CONSUMATORE</H3>");
                    header = string.Format(nota, "Presenza di un libro degli ingredienti", this.Valore(this.Item.Haccp.Ingredienti));
                    dati.Append(header);
                    header = string.Format(nota, "Assegnazione di un numero di lotto per i prodotti di propria produzione", this.Valore(this.Item.Haccp.Lotto));
                    dati.Append(header);
                    if (!(string.IsNullOrEmpty(this.Item.Haccp.NoteLotto))) {
                        header = string.Format("<p><strong>Note</strong>:{0}</p>", this.Item.Haccp.NoteLotto);
                        dati.Append(header);
                    }
                    dati.Append("<p>_________________________________________</p>");
                    dati.Append("<H3>10. VARIAZIONI</H3>");
                    // Here Variazioni is used as a plain bool with the colours swapped: a change
                    // prints as a red Si, and no change as a green No.
                    header = string.Format(nota, "Sono avvenute variazioni (Lavorazioni, macchinari, locali etc)", (this.Item.Haccp.Variazioni ? "<span style=\'color:red;\'>Si</span>" : "<span style=\'color:green;\'>No</span>"));
                    dati.Append(header);
                    if (!(string.IsNullOrEmpty(this.Item.Haccp.NoteVariazioni))) {
                        header = string.Format("<p><strong>Note</strong>:{0}</p>", this.Item.Haccp.NoteVariazioni);
                        dati.Append(header);
                    }
                    dati.Append("<p>_________________________________________</p>");
                    dati.Append("<div style=\'text-align:center;\'><H2>VALUTAZIONE COMPLESSIVA</H2></div>");
                    // Same verdict rule as in the e-mail: only the bool Haccp.Idoneo decides
                    // between IDONEO and NON IDONEO.
                    header = string.Format(nota, "<b>A fronte della verifica effettuata, il Piano di Autocontrollo seguito dal presente esercizio è da ritenersi </b>", (this.Item.Haccp.Idoneo ? "IDONEO" : "NON IDONEO"));
                    dati.Append(header);
                }
                // The general note and the closing tags are added whether or not the checklist was
                // included.
                header = string.Format("<p><strong>Note</strong>:{0}</p></body></html>", this.Item.Note);
                dati.Append(header);
                // Stampa con HTML
                Contatto contatto = null;
                // The client's first contact, if there is one, goes to the print service. An empty
                // contact list passes null.
                if ((contratto.Cliente.Contatti.Count > 0)) {
                    contatto = contratto.Cliente.Contatti[0];
                }
                // The print service is looked up through DependencyService at the moment of the
                // call. The markup travels in Description, with Text set to "HTML", and the page
                // itself is passed along. The awaited result is discarded.
                _ = await DependencyService.Get<IStampa>().Stampa(new Item() { Text = "HTML", Description = dati.ToString() }, contatto, this);
            }
        }
        
        /// <summary>
        /// Loads this page's XAML, then fetches the three named elements into their fields.
        /// FindByName returns null for a name the XAML does not define.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void __InitComponentRuntime() {
            Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(NewTimelinePage));
            // The constructor uses admin_riga right after component setup, so this lookup has to
            // succeed before it runs.
            this.admin_riga = ((Xamarin.Forms.RowDefinition)(this.FindByName("admin_riga")));
            // The two switches are fetched so each Toggled handler can reach the other switch.
            this.Idoneo = ((Xamarin.Forms.Switch)(this.FindByName("Idoneo")));
            this.NonIdoneo = ((Xamarin.Forms.Switch)(this.FindByName("NonIdoneo")));
        }
    }
}
