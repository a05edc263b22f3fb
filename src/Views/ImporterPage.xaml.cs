/*
 * Reads a CSV file, whose path is typed in the page, and imports its rows into the list page just
 * below this one on the navigation stack. That page's BindingContext must derive from
 * ItemsViewModel<T>: T gives the item type, and its SubscribeString gives the message name. The
 * header row maps columns to T's properties by name. Each later row becomes a new T with a fresh
 * Id. Items are sent one by one through MessagingCenter.Send<T> only after every row has
 * converted.
 */
using MelleZo.ViewModels;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views
{
    // Importa le righe di un file CSV nell'archivio della lista da cui si è arrivati: la prima riga nomina le proprietà
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImporterPage : ContentPage
    {
        public ImporterPage()
        {
            InitializeComponent();
            Title = "Importa";
        }

        async void Importa_Clicked(object sender, EventArgs e)
        {
            var stack = Navigation.NavigationStack;
            // The page beneath is the one this page was opened from; with a single page on the
            // stack there is none, and the import stops.
            var lista = stack.Count > 1 ? stack[stack.Count - 2] : null;
            var store = lista?.BindingContext;
            var tipo = store?.GetType();
            // Walks up the base types until it meets a closed ItemsViewModel<>, so subclasses of
            // the store are accepted too.
            while (tipo != null && !(tipo.IsGenericType && tipo.GetGenericTypeDefinition() == typeof(ItemsViewModel<>)))
                tipo = tipo.BaseType;
            if (tipo == null)
            {
                await DisplayAlert("Importa", "Nessun archivio da importare", "OK");
                return;
            }
            if (!File.Exists(percorso.Text ?? ""))
            {
                await DisplayAlert("Importa", "File non trovato", "OK");
                return;
            }

            var itemType = tipo.GetGenericArguments()[0];
            var messaggio = "Add" + tipo.GetProperty("SubscribeString").GetValue(store);
            // Picks the Send overload with one type argument, Send<TSender>(sender, message), and
            // closes it over the item type, so it reaches subscribers of that exact type.
            var send = typeof(MessagingCenter).GetMethods()
                .First(m => m.Name == "Send" && m.GetGenericArguments().Length == 1)
                .MakeGenericMethod(itemType);
            var righe = File.ReadAllLines(percorso.Text).Where(r => r.Trim().Length > 0).ToList();
            // A semicolon is chosen when the header holds one, e.g. "Codice;Descrizione";
            // otherwise a comma is used.
            char sep = righe.Count > 0 && righe[0].Contains(";") ? ';' : ',';
            // A header name with no matching property gives null, and that column is skipped in
            // every row.
            var colonne = righe.Count > 0 ? righe[0].Split(sep).Select(c => itemType.GetProperty(c.Trim())).ToArray() : new System.Reflection.PropertyInfo[0];
            var items = new List<Item>();
            foreach (var riga in righe.Skip(1))
            {
                var item = (Item)Activator.CreateInstance(itemType);
                item.Id = Guid.NewGuid().ToString();
                var valori = riga.Split(sep);
                // Values beyond the header's length, or missing at a row's end, are ignored; empty
                // cells leave the property at its default.
                for (int i = 0; i < colonne.Length && i < valori.Length; i++)
                    if (colonne[i] != null && colonne[i].CanWrite && valori[i].Trim().Length > 0)
                        try
                        {
                            colonne[i].SetValue(item, Converti(valori[i].Trim(), colonne[i].PropertyType));
                        }
                        catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException || ex is ArgumentException)
                        {
                            // items.Count + 2 is the row in the file: one for the header, one for
                            // counting from 1. For example, the third data row is reported as Riga
                            // 4. Blank lines removed earlier are not counted.
                            await DisplayAlert("Importa", $"Riga {items.Count + 2}: valore non valido per {colonne[i].Name} ({valori[i].Trim()})", "OK");
                            return;
                        }
                items.Add(item);
            }
            // Sending happens only here, after the loop, so a single bad value imports nothing.
            foreach (var item in items)
                send.Invoke(null, new object[] { item, messaggio });
            await DisplayAlert("Importa", items.Count + " righe importate", "OK");
            await Navigation.PopAsync();
        }

        static object Converti(string valore, Type tipo)
        {
            // A Nullable<T> property converts to T.
            tipo = Nullable.GetUnderlyingType(tipo) ?? tipo;
            if (tipo == typeof(string))
                return valore;
            // Enum names match regardless of case; a numeric string also parses.
            if (tipo.IsEnum)
                return Enum.Parse(tipo, valore, true);
            // A decimal comma becomes a point for the invariant culture, e.g. 3,5 becomes 3.5. A
            // value such as 1.234,5 becomes 1.234.5 and fails.
            if (tipo == typeof(double) || tipo == typeof(decimal) || tipo == typeof(float))
                valore = valore.Replace(',', '.');
            // Everything else, such as int, bool or DateTime, is parsed with the invariant
            // culture, not the device's.
            return Convert.ChangeType(valore, tipo, CultureInfo.InvariantCulture);
        }
    }
}
