/*
 * Central static state of the app: settings saved with CrossSettings under each property's own
 * name, the REST adapter to the server on port 8046, the local database adapter, a logger, and one
 * view model per archive. Init and InitNoLoad call Crea and then Carica. Crea builds a new REST
 * adapter on every call but creates the local adapter and the view models only the first time.
 * Carica then calls InitAsync on each view model in a fixed order and does not await any of them.
 * GetScadenziario reads the Items of DDTUscita and DDTIngresso, so it only returns what those have
 * already loaded.
 */
using MelleZo.Models;
using MelleZo.Models.Documenti;
using MelleZo.Persist;
using MelleZo.Services;
using MelleZo.Util;
using MelleZo.ViewModels;
using MelleZo.ViewModels.BW;
using Plugin.Settings;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelleZo
{
    public static partial class AppManager
    {
        /// <summary>
        /// The key is nameof(IP_Server), so renaming the property loses the saved value. The
        /// default is null, which App.ControllaServer treats like an unreachable server and so
        /// opens ServerStatusPage.
        /// </summary>
        public static string IP_Server
        {
            get => CrossSettings.Current.GetValueOrDefault(nameof(IP_Server), (string)null);
            set => CrossSettings.Current.AddOrUpdateValue(nameof(IP_Server), value);
        }

        //Il servizio delle fatture elettroniche (NovaSDIService, l'inoltro allo SdI), sulla porta 8046
        public static string IP_EFatture
        {
            get => CrossSettings.Current.GetValueOrDefault(nameof(IP_EFatture), "efatture.example");
            set => CrossSettings.Current.AddOrUpdateValue(nameof(IP_EFatture), value);
        }

        /// <summary>
        /// Stored as an int and read back by casting, so reordering or renumbering TipoPostazione
        /// changes what a saved value means; with nothing saved it is Ufficio.
        /// </summary>
        public static TipoPostazione Postazione
        {
            get => (TipoPostazione)CrossSettings.Current.GetValueOrDefault(nameof(Postazione), (int)TipoPostazione.Ufficio);
            set => CrossSettings.Current.AddOrUpdateValue(nameof(Postazione), (int)value);
        }

        public static bool InCLoud
        {
            get => CrossSettings.Current.GetValueOrDefault(nameof(InCLoud), false);
            set => CrossSettings.Current.AddOrUpdateValue(nameof(InCLoud), value);
        }

        public static bool CaricaSoloAnnoCorrente
        {
            get => CrossSettings.Current.GetValueOrDefault(nameof(CaricaSoloAnnoCorrente), false);
            set => CrossSettings.Current.AddOrUpdateValue(nameof(CaricaSoloAnnoCorrente), value);
        }

        public static bool CaricaArchiviati
        {
            get => CrossSettings.Current.GetValueOrDefault(nameof(CaricaArchiviati), false);
            set => CrossSettings.Current.AddOrUpdateValue(nameof(CaricaArchiviati), value);
        }

        public static bool RitardaRicerca
        {
            get => CrossSettings.Current.GetValueOrDefault(nameof(RitardaRicerca), false);
            set => CrossSettings.Current.AddOrUpdateValue(nameof(RitardaRicerca), value);
        }

        public static bool IsSlidingMenu
        {
            get => CrossSettings.Current.GetValueOrDefault(nameof(IsSlidingMenu), false);
            set => CrossSettings.Current.AddOrUpdateValue(nameof(IsSlidingMenu), value);
        }

        /// <summary>Il calendario del cruscotto BW mostra il riquadro agenda del giorno scelto.</summary>
        public static bool MostraRiquadro
        {
            get => CrossSettings.Current.GetValueOrDefault(nameof(MostraRiquadro), false);
            set => CrossSettings.Current.AddOrUpdateValue(nameof(MostraRiquadro), value);
        }

        //Inizio del periodo dei carichi ai punti vendita esterni
        public static DateTime DataIniEsterni { get; set; } = new DateTime(DateTime.Today.Year, 1, 1);

        /// <summary>
        /// False until Crea has created Impostazioni; after that it is the boolean setting named
        /// "Forfettario".
        /// </summary>
        public static bool Forfettario => Impostazioni != null && Impostazioni.GetImpostazione<bool>("Forfettario");

        /// <summary>
        /// Replaced with a new RestAdapter on every Crea call, so a changed IP_Server takes effect
        /// at the next Init.
        /// </summary>
        public static IAdapter PrimaryAdapter { get; private set; }
        /// <summary>
        /// Created only once, on the first Crea, together with the view models.
        /// </summary>
        public static LocalAdapter SecondaryAdapter { get; private set; }
        public static ILogger Logger { get; } = new Logger();

        /// <summary>
        /// Sends the exception itself as the sender with the message "Error", so subscribers must
        /// register for Exception senders under that message.
        /// </summary>
        public static void SendError(Exception ex) => Xamarin.Forms.MessagingCenter.Send(ex, "Error");

        /// <summary>
        /// All these view models stay null until the first Crea; each later Init reuses the same
        /// instances.
        /// </summary>
        public static AnnoManagerViewModel AnnoManager { get; private set; }
        public static ImpostazioniViewModel Impostazioni { get; private set; }
        public static ClientiViewModel Clienti { get; private set; }
        public static FornitoreViewModel Fornitori { get; private set; }
        public static VettoriViewModel Vettori { get; private set; }
        public static IVAViewModel CodiciIVA { get; private set; }
        public static ContiViewModel Conti { get; private set; }
        public static TerminiPagamentoViewModel TerminiPagamento { get; private set; }
        public static ProdottiViewModel Prodotti { get; private set; }
        public static ImballiViewModel Imballi { get; private set; }
        public static MagazzinoImballi MagazzinoImballi { get; private set; }
        public static CategorieViewModel Categorie { get; private set; }
        public static LottiViewModel Lotti { get; private set; }
        public static MagazzinoViewModel Magazzino { get; private set; }
        public static ArriviViewModel Arrivi { get; private set; }
        public static PesateViewModel Pesate { get; private set; }
        public static EsterniViewModel Esterni { get; private set; }
        public static DocIngressoModelView DDTIngresso { get; private set; }
        public static DocUscitaViewModel DDTUscita { get; private set; }
        public static ProFormaViewModel FattureProForma { get; private set; }
        public static MagazzinoBW MagazzinoBW { get; private set; }
        public static eFattureClientiModel FattureCModel { get; private set; }
        public static eFattureFornitoriModel FattureFModel { get; private set; }
        public static PagamentiViewModel Pagamenti { get; private set; }
        public static PrimaNotaViewModel PrimaNota { get; private set; }
        public static SaldiViewModel Saldi { get; private set; }
        public static AVisitaViewModel AVisita { get; private set; }
        public static AppuntamentiViewModel Appuntamenti { get; private set; }
        public static AuleViewModel Aule { get; private set; }
        public static CollaboratoriViewModel Collaboratori { get; private set; }
        public static ContrattiViewModel Contratti { get; private set; }
        public static CorsiModelView Corsi { get; private set; }
        public static CorsistiViewModel Corsisti { get; private set; }
        public static EntiViewModel Enti { get; private set; }
        public static PreiscrizioniViewModel Iscrizioni { get; private set; }
        public static PartnerViewModel Partners { get; private set; }
        public static PreventiviViewModel Preventivi { get; private set; }
        public static ServiziViewModel Servizi { get; private set; }
        public static TimelineContractViewModel Timeline { get; private set; }

        //Crea gli adattatori e, la prima volta, un contenitore per ogni archivio; poi li inizializza caricandone i dati
        public static void Init(bool reset)
        {
            // Crea must run before Carica, because Carica calls InitAsync on the view models that
            // Crea creates.
            Crea();
            Carica(reset);
        }

        //Come Init, ma i lotti e il magazzino non si caricano: li carica il cruscotto, che ne mostra l'avanzamento
        public static void InitNoLoad()
        {
            Crea();
            // load is true for every archive except Lotti and Magazzino, which get load && false,
            // that is false.
            Carica(true, false);
        }

        static void Crea()
        {
            PrimaryAdapter = new RestAdapter();
            PrimaryAdapter.Init($"http://{IP_Server}:8046/");
            NovaEFatture.Manager.Init();

            // A non-null Clienti means the view models already exist, so later calls keep the
            // existing instances and only re-run Carica. The REST adapter above has already been
            // replaced by then.
            if (Clienti != null)
                return;
            SecondaryAdapter = new LocalAdapter();
            // The local store is the file MelleZo.db, opened once for the app's lifetime.
            SecondaryAdapter.Init("MelleZo.db");
            AnnoManager = new AnnoManagerViewModel();
            Impostazioni = new ImpostazioniViewModel();
            Clienti = new ClientiViewModel();
            Fornitori = new FornitoreViewModel();
            Vettori = new VettoriViewModel();
            CodiciIVA = new IVAViewModel();
            Conti = new ContiViewModel();
            TerminiPagamento = new TerminiPagamentoViewModel();
            Prodotti = new ProdottiViewModel();
            Imballi = new ImballiViewModel();
            MagazzinoImballi = new MagazzinoImballi();
            Categorie = new CategorieViewModel();
            Lotti = new LottiViewModel();
            Magazzino = new MagazzinoViewModel();
            Arrivi = new ArriviViewModel();
            Pesate = new PesateViewModel();
            Esterni = new EsterniViewModel();
            DDTIngresso = new DocIngressoModelView();
            DDTUscita = new DocUscitaViewModel();
            FattureProForma = new ProFormaViewModel();
            MagazzinoBW = new MagazzinoBW();
            FattureCModel = new eFattureClientiModel();
            FattureFModel = new eFattureFornitoriModel();
            Pagamenti = new PagamentiViewModel();
            PrimaNota = new PrimaNotaViewModel();
            Saldi = new SaldiViewModel();
            AVisita = new AVisitaViewModel();
            Appuntamenti = new AppuntamentiViewModel();
            Aule = new AuleViewModel();
            Collaboratori = new CollaboratoriViewModel();
            Contratti = new ContrattiViewModel();
            Corsi = new CorsiModelView();
            Corsisti = new CorsistiViewModel();
            Enti = new EntiViewModel();
            Iscrizioni = new PreiscrizioniViewModel();
            Partners = new PartnerViewModel();
            Preventivi = new PreventiviViewModel();
            Servizi = new ServiziViewModel();
            Timeline = new TimelineContractViewModel();
        }

        /// <summary>
        /// load goes to every InitAsync unchanged; magazzino only gates Lotti and Magazzino.
        /// Init(false) passes false to all of them, and InitNoLoad passes true everywhere except
        /// those two.
        /// </summary>
        static void Carica(bool load, bool magazzino = true)
        {
            // AnnoManager and Impostazioni are started first. Since none of these calls is
            // awaited, later ones may begin before earlier ones finish.
            AnnoManager.InitAsync(load);
            Impostazioni.InitAsync(load);
            Clienti.InitAsync(load);
            Fornitori.InitAsync(load);
            Vettori.InitAsync(load);
            CodiciIVA.InitAsync(load);
            Conti.InitAsync(load);
            TerminiPagamento.InitAsync(load);
            Prodotti.InitAsync(load);
            Imballi.InitAsync(load);
            MagazzinoImballi.InitAsync(load);
            Categorie.InitAsync(load);
            Lotti.InitAsync(load && magazzino);
            Magazzino.InitAsync(load && magazzino);
            Arrivi.InitAsync(load);
            Pesate.InitAsync(load);
            Esterni.InitAsync(load);
            DDTIngresso.InitAsync(load);
            DDTUscita.InitAsync(load);
            FattureProForma.InitAsync(load);
            MagazzinoBW.InitAsync(load);
            FattureCModel.InitAsync(load);
            FattureFModel.InitAsync(load);
            Pagamenti.InitAsync(load);
            PrimaNota.InitAsync(load);
            Saldi.InitAsync(load);
            AVisita.InitAsync(load);
            Appuntamenti.InitAsync(load);
            Aule.InitAsync(load);
            Collaboratori.InitAsync(load);
            Contratti.InitAsync(load);
            Corsi.InitAsync(load);
            Corsisti.InitAsync(load);
            Enti.InitAsync(load);
            Iscrizioni.InitAsync(load);
            Partners.InitAsync(load);
            Preventivi.InitAsync(load);
            Servizi.InitAsync(load);
            Timeline.InitAsync(load);
        }

        //Il server non offre transazioni: l'inizio e la fine del gruppo di operazioni restano nel log
        public static void BeginTransaction()
        {
            // No real transaction happens: the call only writes a Debug entry, and
            // CommitTransaction writes the matching "Fine".
            Logger.Log(LogLevel.Debug, "Transazione", "Inizio");
        }

        public static void CommitTransaction()
        {
            Logger.Log(LogLevel.Debug, "Transazione", "Fine");
        }

        //Scadenziario: rate dei documenti con scadenza nel periodo, da pagare (documenti in entrata) e da incassare (in uscita);
        //tutte, o solo quelle non ancora saldate
        public static List<PagamentoItem> GetScadenziario(DateTime dal, DateTime al, bool tutti, bool pagamenti, bool incassi)
        {
            // Sales documents (incassi) are added first, then purchase documents (pagamenti), and
            // the list is not sorted by date. With both flags false the list is empty.
            var rate = new List<PagamentoItem>();
            if (incassi)
                foreach (var doc in DDTUscita.Items)
                    rate.AddRange(GetRate(doc, doc.Cliente, true, doc.Causale.ToString(), dal, al, tutti));
            if (pagamenti)
                foreach (var doc in DDTIngresso.Items)
                    rate.AddRange(GetRate(doc, doc.Fornitore, false, doc.Causale.ToString(), dal, al, tutti));
            return rate;
        }

        static IEnumerable<PagamentoItem> GetRate(DocumentoBase doc, Fornitore soggetto, bool cliente, string causale, DateTime dal, DateTime al, bool tutti)
        {
            // A document without payment terms gives no instalments.
            if (doc.Pagamenti == null)
                yield break;
            var atomi = doc.Pagamenti.AtomPagamenti;
            // The window covers the whole of both end days. For example, dal = 1 March 10:00 and
            // al = 31 March 09:00 keeps due dates from 1 March 00:00 up to, but not including, 1
            // April 00:00.
            foreach (var ap in atomi.Where(o => o.Scadenza >= dal.Date && o.Scadenza < al.Date.AddDays(1)))
            {
                // Data and Scadenza both take the due date, and IsIncasso equals IsCliente, so
                // every sales instalment counts as a collection.
                var rata = new PagamentoItem
                {
                    Id = ap.Id,
                    Day = ap.Day,
                    Data = ap.Scadenza,
                    Scadenza = ap.Scadenza,
                    Fornitore = soggetto,
                    IsCliente = cliente,
                    IsIncasso = cliente,
                    IdConto = ap.IdConto,
                    Metodo = doc.Pagamenti.Codice,
                    Causale = causale.SplitCamelCase(),
                    Documento = doc.RiferimentoString,
                    Riferimento = new RiferimentoDocumento { Data = doc.Data, IdDocumento = doc.Id, NumeroDocumento = doc.NumeroDocumento },
                    ImportoDovuto = ap.ImportoDovuto,
                    ImportoPagato = ap.Importo,
                    Rata = $"{atomi.IndexOf(ap) + 1}/{atomi.Count}"
                };
                // The Saldato filter runs after the item is built, so dropping settled instalments
                // never shifts the "n/m" numbering of the others.
                if (tutti || !rata.Saldato)
                    yield return rata;
            }
        }
    }
}
