// Stand-in for the platform head (UWP/Android): starts MelleZo.App on the UI thread, prints the page, runs typed commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MelleZo.Models;
using MelleZo.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace MelleZo.ConsoleHost
{
    /// <summary>The device's "close the app": the host stops.</summary>
    sealed class ExitAppStandIn : IExitApp
    {
        /// <summary>
        /// Unlike a device, where the app closes, the process keeps running here: the flag only
        /// makes the loops in Main stop, and Main then returns 0.
        /// </summary>
        public void ExitApp() { Console.WriteLine("(program exited)"); Program.Exited = true; }
    }

    /// <summary>No GPS here: every answer is "no position".</summary>
    sealed class GetLocationStandIn : IGetLocation
    {
        public Task<string> GetLocation(Page parent) => Task.FromResult<string>(null);
        public Task<string> NavigaVerso(IndirizzoSpedizione indirizzo, Page parent) => Task.FromResult<string>(null);
    }

    /// <summary>No printer here: each request prints one line naming what it was asked to print.</summary>
    sealed class StampaStandIn : IStampa
    {
        /// <summary>
        /// Every request reports success (true) at once and only writes a line to the console,
        /// whereas on a device the request goes to a printer or a mail client.
        /// </summary>
        static Task<bool> Riga(string cosa) { Console.WriteLine($"(printed: {cosa})"); return Task.FromResult(true); }
        public Task<bool> Stampa(Lotto page, Page parent, int numcopies) => Riga($"label of lot {page?.Text} x{numcopies}");
        public Task<bool> StampaEtichetta(MelleZo.Models.Documenti.DocumentoUscita doc, Page parent, int numcopies) => Riga($"label of {doc?.RiferimentoString} x{numcopies}");
        public Task<bool> Stampa(Item item, Contatto destinatario, Page parent) => Riga($"{item?.GetType().Name} {item?.Text}");
        public Task<bool> Invia(Item item, Contatto destinatario, Page parent) => Riga($"{item?.GetType().Name} {item?.Text} (to send to {destinatario?.Email})");
        public Task<bool> Stampa(List<Item> list, string titolo, string sottotitolo, Contatto destinatario, Page parent) => Riga($"{titolo}, {sottotitolo}, {list?.Count} rows");
    }

    static class Program
    {
        /// <summary>
        /// A command is read only after the previous one has settled, meaning nothing was queued
        /// for 300 ms or 5 s have passed. On a touch screen, taps can arrive while work is still
        /// queued.
        /// </summary>
        const int QuietMs = 300, MaxSettleMs = 5000;
        const string Help = "commands: show | tap <name|text|#> | type <name|placeholder|#> <text> | pick <name|#> <text|#> | date <name|#> <yyyy-mm-dd> | time <name|#> <hh:mm>"
            + " | toggle <name|#> | select <list> <row> | answer <button> | scan <code> | back | quit";

        public static volatile bool Exited;
        static bool _quit, _eof, _ran, _print;
        static App _app;
        static bool _startFailed;
        /// <summary>
        /// The screen has a fixed size of 1280×800, or 400×800 as a phone, whereas a device lays
        /// pages out at the size of its own display.
        /// </summary>
        static Rectangle _screenSize = new Rectangle(0, 0, 1280, 800);

        static int Main(string[] args)
        {
            Console.OutputEncoding = Encoding.UTF8;
            // the device the program was written for is Italian: numbers and dates are typed and shown as there
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("it-IT");
            // The idiom and platform come from the MELLEZO_IDIOM variable, not from the hardware:
            // "Phone" in any letter case acts as Android, and anything else or unset acts as a UWP
            // desktop.
            bool phone = string.Equals(Environment.GetEnvironmentVariable("MELLEZO_IDIOM"), "Phone", StringComparison.OrdinalIgnoreCase);
            Device.Idiom = phone ? TargetIdiom.Phone : TargetIdiom.Desktop;
            Device.RuntimePlatform = phone ? Device.Android : Device.UWP;
            if (phone) _screenSize = new Rectangle(0, 0, 400, 800);
            DependencyService.RegisterSingleton<IExitApp>(new ExitAppStandIn());
            DependencyService.RegisterSingleton<IGetLocation>(new GetLocationStandIn());
            DependencyService.RegisterSingleton<IStampa>(new StampaStandIn());
            var file = new FileStandIn(Environment.GetEnvironmentVariable("MELLEZO_FILES") ?? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "MelleZo-files"));
            DependencyService.RegisterSingleton<IFileExporter>(file);
            DependencyService.RegisterSingleton<IEFatturaFileStore>(file);
            Console.WriteLine($"files: {file.Cartella}");
            Dialogs.Handler = Dialogs.WaitForAnswer;
            MainThread.UnhandledException = e =>
            {
                Console.WriteLine($"[exception] {e.GetType().Name}: {e.Message}");
                Console.Error.WriteLine(e);
            };

            // This thread pumps MainThread: it is the UI thread.
            MainThread.Post(() =>
            {
                try { _app = new App(); }
                catch (Exception e) { MainThread.UnhandledException(e); _startFailed = true; }
            });
            MainThread.PumpUntil(() => Exited || _startFailed || _app?.MainPage != null, TimeSpan.FromSeconds(60));
            if (_startFailed) return 1;
            if (!Exited)
            {
                MainThread.Post(_app.SendStart);
                Settle();
            }
            if (!Exited) Print();

            var next = new SemaphoreSlim(0);
            var reader = new Thread(() =>
            {
                while (true)
                {
                    var line = Console.ReadLine();
                    if (line == null) { MainThread.Post(() => _eof = true); return; }
                    MainThread.Post(() => { _ran = true; _print = Execute(line); });
                    next.Wait();
                }
            }) { IsBackground = true, Name = "stdin" };
            reader.Start();

            while (!Exited && !_quit)
            {
                MainThread.PumpUntil(() => _ran || _eof || Exited || _quit, TimeSpan.FromMinutes(1));
                if (_ran)
                {
                    _ran = false;
                    if (_print && !_quit) { Settle(); if (!Exited) Print(); }
                    next.Release();
                }
                else if (_eof)
                {
                    if (Settle() > 0 && !Exited) Print();
                    break;
                }
            }
            return 0;
        }

        /// <summary>Pumps until nothing has been queued for QuietMs (at most MaxSettleMs); returns how many actions ran.
        /// The pages on screen are given the screen's size, as a platform does.</summary>
        static int Settle()
        {
            var start = DateTime.UtcNow;
            var last = start;
            int total = 0;
            while (!Exited)
            {
                foreach (var p in PageHost.Path(PageHost.TopPage)) p.Layout(_screenSize);
                int n = MainThread.RunPending();
                total += n;
                var now = DateTime.UtcNow;
                if (n > 0) last = now;
                else if ((now - last).TotalMilliseconds >= QuietMs || (now - start).TotalMilliseconds >= MaxSettleMs) break;
                else Thread.Sleep(10);
            }
            return total;
        }

        static void Print()
        {
            foreach (var l in Screen.Build().Lines) Console.WriteLine(l);
            // The prompt is written only when input comes from a keyboard. With redirected input,
            // Execute echoes each command instead.
            if (!Console.IsInputRedirected) Console.Write("> ");
        }

        static bool Error(string message) { Console.WriteLine("! " + message); return false; }

        /// <summary>Runs one command on the UI thread; true when the page should be printed afterwards.</summary>
        static bool Execute(string line)
        {
            if (Console.IsInputRedirected) Console.WriteLine("> " + line);
            var words = Split(line);
            if (words.Count == 0) return false;
            var cmd = words[0].ToLowerInvariant();
            var args = words.Skip(1).ToList();
            string all = string.Join(" ", args);
            var screen = Screen.Build();
            Target t;
            switch (cmd)
            {
                case "show":
                    return true;
                case "quit":
                case "exit":
                    _quit = true;
                    return false;
                case "help":
                    Console.WriteLine(Help);
                    return false;
                case "tap":
                    t = screen.Find(Kind.Tap, all);
                    if (t == null && screen.Schedule != null && DateTime.TryParseExact(all, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var day))
                    {
                        screen.Schedule.SendCellTapped(day);
                        return true;
                    }
                    if (t == null) return Error($"nothing to tap called '{all}'");
                    if (!t.Enabled) return Error($"'{all}' is disabled");
                    t.Act();
                    return true;
                case "toggle":
                    t = screen.Find(Kind.Switch, all);
                    if (t == null) return Error($"no switch '{all}'");
                    if (!t.Enabled) return Error($"'{all}' is disabled");
                    t.Act();
                    return true;
                case "type":
                    {
                        var (target, text) = Greedy(screen, Kind.Input, args);
                        if (target == null) return Error($"no input field '{all}'");
                        if (!target.Enabled) return Error($"'{target.Name ?? target.Text}' is not editable");
                        if (target.Control is InputView iv) { iv.Focus(); iv.SendTextInput(text); iv.Unfocus(); }
                        return true;
                    }
                case "pick":
                    {
                        var (target, value) = Greedy(screen, Kind.Picker, args);
                        if (target == null) return Error($"no picker '{all}'");
                        var p = (Picker)target.Control;
                        int i = p.Items.ToList().FindIndex(s => Screen.Eq(s, value));
                        if (i < 0 && (!int.TryParse(value, out i) || i < 0 || i >= p.Items.Count)) return Error($"'{value}' is not among the picker's entries");
                        p.SendSelect(i);
                        return true;
                    }
                case "date":
                    {
                        if (args.Count < 2) return Error("usage: date <name> <yyyy-mm-dd>");
                        t = screen.Find(Kind.Date, string.Join(" ", args.Take(args.Count - 1)));
                        if (t == null) return Error($"no date picker '{string.Join(" ", args.Take(args.Count - 1))}'");
                        if (!DateTime.TryParseExact(args.Last(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d))
                            return Error($"'{args.Last()}' is not a yyyy-mm-dd date");
                        ((DatePicker)t.Control).SendDate(d);
                        return true;
                    }
                case "time":
                    {
                        if (args.Count < 2) return Error("usage: time <name> <hh:mm>");
                        t = screen.Find(Kind.Time, string.Join(" ", args.Take(args.Count - 1)));
                        if (t == null) return Error($"no time picker '{string.Join(" ", args.Take(args.Count - 1))}'");
                        if (!TimeSpan.TryParseExact(args.Last(), "hh\\:mm", CultureInfo.InvariantCulture, out var h))
                            return Error($"'{args.Last()}' is not a hh:mm time");
                        ((TimePicker)t.Control).SendTime(h);
                        return true;
                    }
                case "select":
                    {
                        if (args.Count == 0 || !int.TryParse(args.Last(), out var row)) return Error("usage: select <list> <row>");
                        var key = string.Join(" ", args.Take(args.Count - 1));
                        var lists = screen.Targets.Where(x => x.Kind == Kind.List).ToList();
                        t = key.Length == 0 && lists.Count == 1 ? lists[0] : screen.Find(Kind.List, key);
                        if (t == null) return Error(key.Length == 0 ? "which list? (select <list> <row>)" : $"no list '{key}'");
                        var lv = (ListView)t.Control;
                        if (row < 0 || row >= lv.Rows.Count) return Error($"the list has no row {row}");
                        lv.TapRow(row);
                        return true;
                    }
                case "answer":
                    {
                        List<AlertRequest> open;
                        lock (Dialogs.Log) open = Dialogs.Log.Where(r => !r.IsAnswered).ToList();
                        var req = open.LastOrDefault();
                        if (req == null) return Error("no open alert");
                        var choice = req.Choices.FirstOrDefault(c => Screen.Eq(c, all));
                        if (req.IsPrompt) { req.Answer(Screen.Eq(all, req.Cancel) ? null : Screen.Eq(all, req.Accept) ? req.InitialValue : all); return true; }
                        if (choice == null && int.TryParse(all, out var n) && n >= 0 && n < req.Choices.Count) choice = req.Choices[n];
                        if (choice == null) return Error($"the alert has no button '{all}'");
                        else req.Answer(choice);
                        return true;
                    }
                case "scan":
                    if (!(PageHost.VisiblePage is ZXing.Net.Mobile.Forms.ZXingScannerPage scanner)) return Error("no scanner page is shown");
                    // Whatever the code, the result claims the All_1D group as its format and
                    // carries no raw bytes or result points, whereas a real scan reports the
                    // format it actually decoded.
                    scanner.RaiseScanResult(new ZXing.Result(all, null, null, ZXing.BarcodeFormat.All_1D));
                    return true;
                case "back":
                    {
                        var modal = Application.Current?.ModalStack.LastOrDefault();
                        if (modal != null)
                        {
                            if (!modal.SendBackButtonPressed()) modal.Navigation.PopModalAsync();
                            return true;
                        }
                        var main = Application.Current?.MainPage;
                        if (main != null && main.SendBackButtonPressed()) return true;
                        return Error("nothing to go back to");
                    }
                default:
                    return Error($"unknown command '{words[0]}' ({Help})");
            }
        }

        /// <summary>Splits "target words... value words..." by taking the longest leading words that name a target.</summary>
        static (Target, string) Greedy(Screen screen, Kind kind, List<string> args)
        {
            for (int k = args.Count - 1; k >= 1; k--)
            {
                var t = screen.Find(kind, string.Join(" ", args.Take(k)));
                if (t != null) return (t, string.Join(" ", args.Skip(k)));
            }
            return (args.Count > 0 ? screen.Find(kind, string.Join(" ", args)) : null, "");
        }

        /// <summary>Words separated by spaces; "double quotes" keep spaces inside one word.</summary>
        static List<string> Split(string line)
        {
            var words = new List<string>();
            var sb = new StringBuilder();
            bool quoted = false, any = false;
            foreach (var ch in line)
            {
                if (ch == '"') { quoted = !quoted; any = true; }
                else if (char.IsWhiteSpace(ch) && !quoted) { if (any) words.Add(sb.ToString()); sb.Clear(); any = false; }
                else { sb.Append(ch); any = true; }
            }
            if (any) words.Add(sb.ToString());
            return words;
        }
    }
}
