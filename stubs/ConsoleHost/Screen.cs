// Stand-in for the platform head (UWP/Android): what the screen shows, as text lines, and what on it can be touched.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace MelleZo.ConsoleHost
{
    enum Kind { Tap, Input, Picker, Date, Time, Switch, List }

    /// <summary>Something the user can touch: found by x:Name, then text, then its printed number (#n, counted per kind).</summary>
    sealed class Target
    {
        public Kind Kind;
        public int Index = -1;
        public string Name;
        public string Text;
        public string[] Alt = new string[0];
        public Element Control;
        public Action Act;
        public bool Enabled = true;
    }

    sealed class Screen
    {
        /// <summary>
        /// Only the first 40 rows of a list or calendar are printed, yet every row stays a target
        /// by its text. A device shows only what is scrolled into view.
        /// </summary>
        const int MaxRows = 40;
        public readonly List<string> Lines = new List<string>();
        public readonly List<Target> Targets = new List<Target>();
        /// <summary>The calendar on screen, if any: "tap <yyyy-mm-dd>" taps its day.</summary>
        public Syncfusion.SfSchedule.XForms.SfSchedule Schedule;
        readonly Dictionary<Kind, int> _count = new Dictionary<Kind, int>();

        /// <summary>A list row being printed: its label texts and the controls inside it.</summary>
        sealed class Row { public List<string> Texts = new List<string>(); public List<string> Extras = new List<string>(); }

        public static Screen Build() { var s = new Screen(); s.BuildAll(); return s; }

        public Target Find(Kind kind, string key)
        {
            key = (key ?? "").Trim();
            var c = Targets.Where(t => t.Kind == kind).ToList();
            return c.FirstOrDefault(t => Eq(t.Name, key))
                ?? c.FirstOrDefault(t => Eq(t.Text, key) || t.Alt.Any(a => Eq(a, key)))
                ?? (int.TryParse(key, out var n) ? c.FirstOrDefault(t => t.Index == n) : null);
        }

        public static bool Eq(string a, string b) => a != null && b != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);

        Target Add(Kind kind, Element e, string text, bool numbered, Action act, bool enabled = true)
        {
            var t = new Target { Kind = kind, Name = e?.StyleId, Text = text, Control = e, Act = act, Enabled = enabled };
            if (numbered) { _count.TryGetValue(kind, out var n); t.Index = n; _count[kind] = n + 1; }
            Targets.Add(t);
            return t;
        }

        void BuildAll()
        {
            var top = PageHost.TopPage;
            if (top == null) { Lines.Add("(no page yet)"); return; }
            var titles = new List<string>();
            if (Application.Current?.MainPage != null) Titles(Application.Current.MainPage, titles);
            foreach (var m in Application.Current?.ModalStack ?? new List<Page>()) Titles(m, titles);
            Lines.Add("== " + string.Join(" > ", titles.Where((t, i) => i == 0 || t != titles[i - 1])));
            var leaf = PageHost.VisiblePage;
            Lines.Add($"{leaf.Title} [{leaf.GetType().Name}]{(leaf.IsBusy ? " (busy)" : "")}");

            var path = PageHost.Path(top);
            var tools = path.SelectMany(p => p.ToolbarItems).ToList();
            if (tools.Count > 0)
            {
                Lines.Add("[toolbar] " + string.Join(" | ", tools.Select(t => t.Text ?? t.StyleId ?? "?")));
                foreach (var t in tools) Add(Kind.Tap, t, t.Text, false, t.Activate, t.IsEnabled);
            }
            foreach (var tp in path.OfType<TabbedPage>())
            {
                Lines.Add("[tabs] " + string.Join(" | ", tp.Children.Select(c => c == tp.CurrentPage ? "*" + c.Title + "*" : c.Title)));
                foreach (var c in tp.Children.ToList()) Add(Kind.Tap, c, c.Title, false, () => tp.CurrentPage = c).Alt = new[] { "tab " + tp.Children.IndexOf(c) };
            }
            WalkPage(leaf, 0);
            foreach (var md in path.OfType<MasterDetailPage>())
                if (md.Master != null) { Lines.Add("[menu] " + md.Master.Title); WalkPage(PageHost.Leaf(md.Master), 1); }

            List<AlertRequest> open;
            lock (Dialogs.Log) open = Dialogs.Log.Where(r => !r.IsAnswered).ToList();
            foreach (var r in open)
                Lines.Add($"[{(r.IsActionSheet ? "actionsheet" : r.IsPrompt ? "prompt" : "alert")}] {r.Title}"
                    + (r.Message != null ? ": " + r.Message : "") + $" [buttons: {string.Join(" | ", r.Choices)}]");
        }

        static void Titles(Page p, List<string> acc)
        {
            if (p == null) return;
            if (!string.IsNullOrEmpty(p.Title)) acc.Add(p.Title);
            if (p is NavigationPage np)
            {
                var pages = np.Pages;
                foreach (var q in pages.Take(pages.Count - 1)) if (!string.IsNullOrEmpty(q.Title)) acc.Add(q.Title);
                Titles(np.CurrentPage, acc);
            }
            else if (p is MasterDetailPage md) Titles(md.Detail, acc);
            else if (p is TabbedPage tp) Titles(tp.CurrentPage, acc);
        }

        void WalkPage(Page p, int depth)
        {
            if (p is ContentPage cp) Walk(cp.Content, depth, null);
        }

        void Line(int depth, Row row, string text)
        {
            if (row != null) row.Extras.Add("<" + text + ">");
            else Lines.Add(new string(' ', depth * 2) + text);
        }

        static string Nm(Element e) => string.IsNullOrEmpty(e.StyleId) ? "" : $" ({e.StyleId})";
        static string Kn(Element e) => e.GetType().Name;
        static string OnOff(bool b) => b ? "on" : "off";
        static string Flags(VisualElement v) => v.IsEnabled ? "" : " (disabled)";
        static string Flat(string s) => s?.Replace("\r", "").Replace("\n", "\\n");

        void Walk(Element e, int depth, Row row)
        {
            if (e == null || (e is VisualElement ve && !ve.IsVisible)) return;
            Target t;
            switch (e)
            {
                case Label l:
                    var tx = Flat(l.Text);
                    if (row != null) { if (!string.IsNullOrEmpty(tx)) row.Texts.Add(tx); }
                    else if (!string.IsNullOrEmpty(tx) || e.StyleId != null) Line(depth, row, $"Label{Nm(l)}: {tx}");
                    return;
                case Button b:
                    t = Add(Kind.Tap, b, b.Text, true, b.SendClicked, b.IsEnabled);
                    Line(depth, row, $"Button #{t.Index}{Nm(b)}: {b.Text}{Flags(b)}");
                    return;
                case InputView iv:
                    t = Add(Kind.Input, iv, iv.Placeholder, true, null, iv.IsEnabled && !iv.IsReadOnly);
                    var val = string.IsNullOrEmpty(iv.Text) ? (iv.Placeholder != null ? $"[{iv.Placeholder}]" : "\"\"")
                        : iv is Entry en && en.IsPassword ? "***" : $"\"{Flat(iv.Text)}\"";
                    Line(depth, row, $"{Kn(iv)} #{t.Index}{Nm(iv)}: {val}{Flags(iv)}{(iv.IsReadOnly ? " (read-only)" : "")}");
                    return;
                case Switch sw:
                    t = Add(Kind.Switch, sw, null, true, sw.SendToggle, sw.IsEnabled);
                    Line(depth, row, $"Switch #{t.Index}{Nm(sw)}: {OnOff(sw.IsToggled)}{Flags(sw)}");
                    return;
                case CheckBox cb:
                    t = Add(Kind.Switch, cb, null, true, cb.SendToggle, cb.IsEnabled);
                    Line(depth, row, $"CheckBox #{t.Index}{Nm(cb)}: {OnOff(cb.IsChecked)}{Flags(cb)}");
                    return;
                case Picker p:
                    t = Add(Kind.Picker, p, p.Title, true, null, p.IsEnabled);
                    var items = p.Items.ToList();
                    var sel = p.SelectedIndex >= 0 && p.SelectedIndex < items.Count ? items[p.SelectedIndex] : "(none)";
                    var opts = items.Count <= 10 ? "{" + string.Join(" / ", items) + "}" : $"{{{items.Count} options}}";
                    Line(depth, row, $"Picker #{t.Index}{Nm(p)}: {sel} {opts}{Flags(p)}");
                    return;
                case DatePicker dp:
                    t = Add(Kind.Date, dp, null, true, null, dp.IsEnabled);
                    Line(depth, row, $"DatePicker #{t.Index}{Nm(dp)}: {dp.Date:yyyy-MM-dd}{Flags(dp)}");
                    return;
                case TimePicker tp:
                    t = Add(Kind.Time, tp, null, true, null, tp.IsEnabled);
                    Line(depth, row, $"TimePicker #{t.Index}{Nm(tp)}: {tp.Time:hh\\:mm}{Flags(tp)}");
                    return;
                case Stepper st:
                    Line(depth, row, $"Stepper{Nm(st)}: {st.Value}");
                    return;
                case ActivityIndicator ai:
                    if (ai.IsRunning) Line(depth, row, "(loading)");
                    return;
                // Images, box views and progress bars print nothing and cannot be touched, though
                // a device draws them.
                case Image _: case BoxView _: case ProgressBar _:
                    return;
                case ListView lv:
                    WalkList(lv, depth);
                    return;
                case TableView tv:
                    WalkTable(tv, depth, row);
                    return;
                case Syncfusion.SfSchedule.XForms.SfSchedule sc:
                    WalkSchedule(sc, depth);
                    return;
            }
            var kids = e.LogicalChildren.ToList();
            // Gesture recognizers are never made targets on any element, so taps that a touch
            // screen would send to them cannot be performed. Other controls without children print
            // only their type and x:Name.
            if (kids.Count == 0 && !(e is Layout)) Line(depth, row, Kn(e) + Nm(e));
            foreach (var k in kids) Walk(k, depth, row);
        }

        void WalkList(ListView lv, int depth)
        {
            var t = Add(Kind.List, lv, null, true, null, lv.IsEnabled);
            var rows = lv.Rows;
            var items = lv.Items;
            Lines.Add(new string(' ', depth * 2) + $"List #{t.Index}{Nm(lv)}: {rows.Count} rows{Flags(lv)}");
            if (lv.Header is Element h) Walk(h, depth + 1, null);
            var groups = lv.IsGroupingEnabled ? lv.Groups : null;
            int gi = 0, left = 0;
            for (int i = 0; i < rows.Count; i++)
            {
                if (groups != null)
                    while (left == 0 && gi < groups.Count)
                    {
                        var g = groups[gi++];
                        left = g.Cells.Count;
                        if (i < MaxRows) Lines.Add(new string(' ', depth * 2 + 2) + $"-- {CellText(g.Header, depth).Item1} --");
                    }
                left--;
                var (text, extras) = CellText(rows[i], depth + 1);
                int idx = i;
                var rt = Add(Kind.Tap, rows[i], text, false, () => lv.TapRow(idx), lv.IsEnabled && rows[i].IsEnabled);
                rt.Alt = text.Split(new[] { " | " }, StringSplitOptions.None);
                if (i < MaxRows)
                    Lines.Add(new string(' ', depth * 2 + 2) + $"[{i}]{(ReferenceEquals(items[i], lv.SelectedItem) && items[i] != null ? "*" : "")} {text}{extras}");
            }
            if (rows.Count > MaxRows) Lines.Add(new string(' ', depth * 2 + 2) + $"... ({rows.Count - MaxRows} more)");
            if (lv.Footer is Element f) Walk(f, depth + 1, null);
        }

        /// <summary>The calendar as its appointments by date, each one tappable (by subject or number).</summary>
        void WalkSchedule(Syncfusion.SfSchedule.XForms.SfSchedule sc, int depth)
        {
            // The calendar is shown as a flat list of all its appointments, not as a grid of days,
            // and no view mode or visible date range limits what is listed.
            Schedule = sc;
            var apps = sc.Appointments;
            Lines.Add(new string(' ', depth * 2) + $"Schedule{Nm(sc)}: {apps.Count} appointments (tap one, or a day: tap <yyyy-mm-dd>)");
            for (int i = 0; i < apps.Count; i++)
            {
                var a = apps[i];
                var t = Add(Kind.Tap, null, Flat(a.Subject), true, () => sc.TapAppointment(a), sc.IsEnabled);
                if (i < MaxRows)
                    Lines.Add(new string(' ', depth * 2 + 2) + $"Appointment #{t.Index}: {a.StartTime:yyyy-MM-dd}{(a.IsAllDay ? "" : a.StartTime.ToString(" HH:mm"))} {Flat(a.Subject)}");
            }
            if (apps.Count > MaxRows) Lines.Add(new string(' ', depth * 2 + 2) + $"... ({apps.Count - MaxRows} more)");
        }

        /// <summary>A cell's texts joined with " | ", and the controls in it (numbered like the rest).</summary>
        (string, string) CellText(Cell c, int depth)
        {
            var row = new Row();
            switch (c)
            {
                case null: break;
                case TextCell tc: row.Texts.AddRange(new[] { tc.Text, tc.Detail }.Where(s => !string.IsNullOrEmpty(s))); break;
                case ViewCell vc: Walk(vc.View, depth, row); break;
            }
            if (c != null && c.HasContextActions)
                foreach (var m in c.ContextActions)
                {
                    var t = Add(Kind.Tap, m, m.Text, true, m.Activate, m.IsEnabled);
                    row.Extras.Add($"<MenuItem #{t.Index}: {m.Text}>");
                }
            return (string.Join(" | ", row.Texts), row.Extras.Count == 0 ? "" : "  " + string.Join(" ", row.Extras));
        }

        void WalkTable(TableView tv, int depth, Row row)
        {
            if (tv.Root == null) return;
            foreach (var section in tv.Root)
            {
                if (!string.IsNullOrEmpty(section.Title)) Line(depth, row, $"-- {section.Title} --");
                foreach (var cell in section)
                {
                    Target t;
                    switch (cell)
                    {
                        case ViewCell vc:
                            Walk(vc.View, depth, row);
                            break;
                        default:
                            var (text, extras) = CellText(cell, depth);
                            t = Add(Kind.Tap, cell, text, true, cell.SendTapped, cell.IsEnabled);
                            t.Alt = text.Split(new[] { " | " }, StringSplitOptions.None);
                            Line(depth, row, $"{Kn(cell)} #{t.Index}{Nm(cell)}: {text}{extras}");
                            break;
                    }
                }
            }
        }
    }
}
