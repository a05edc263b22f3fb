/*
 * Helpers used across the app. They split identifiers into words, clone objects, build invoice
 * file names from VAT ids, hide toolbar items on some workstations, and reset navigation to the
 * root page. The navigation reset first calls CleanUp on each page in the stack, or on each child
 * of a tabbed page, and only then pops to the root.
 */
using FatturaElettronica.Common;
using FatturaElettronica.Ordinaria;
using MelleZo.Models;
using MelleZo.Services;
using MelleZo.Views;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MelleZo
{
    public static class Extensions
    {
        public static string SplitCamelCase(this string str)
        {
            // Adds a space at a lower-to-upper case change or before the last capital of a run
            // that is followed by a lowercase letter, and turns each underscore into a space. For
            // example, "IdFiscaleIVA" becomes "Id Fiscale IVA", "XMLFile" becomes "XML File", and
            // null becomes "".
            return System.Text.RegularExpressions.Regex.Replace(str ?? "", "(?<=[a-z])(?=[A-Z])|(?<=[A-Z])(?=[A-Z][a-z])|_", " ");
        }

        public static T BinaryClone<T>(this T obj)
        {
            return Serializzatore<T>.BinaryClone(obj);
        }

        public static string GetIdIVA(this IdFiscaleIVA anagrafica)
        {
            // Country code directly followed by the code, with no separator.
            return $"{anagrafica.IdPaese}{anagrafica.IdCodice}";
        }

        public static string GetFatturaClienteFileName(this FatturaOrdinaria fattura)
        {
            // Named from the CedentePrestatore id plus ProgressivoInvio. A null anywhere in the
            // chain throws.
            return $"{fattura.FatturaElettronicaHeader.CedentePrestatore.DatiAnagrafici.IdFiscaleIVA.GetIdIVA()}_{fattura.FatturaElettronicaHeader.DatiTrasmissione.ProgressivoInvio}.xml";
        }

        public static string GetFatturaFornitoreFileName(this FatturaOrdinaria fattura)
        {
            // Same pattern as the line above, but it uses the CessionarioCommittente id.
            return $"{fattura.FatturaElettronicaHeader.CessionarioCommittente.DatiAnagrafici.IdFiscaleIVA.GetIdIVA()}_{fattura.FatturaElettronicaHeader.DatiTrasmissione.ProgressivoInvio}.xml";
        }

        public static void AddCommonToolbar(this ContentPage page)
        {
            // Only removes items. Amministrativa and Dirigente workstations keep the page's own
            // toolbar.
            if (AppManager.Postazione != TipoPostazione.Amministrativa && AppManager.Postazione != TipoPostazione.Dirigente) page.ToolbarItems.Clear();
        }

        public static void AddCommonToolbar(this Page page)
        {
            if (AppManager.Postazione != TipoPostazione.Amministrativa && AppManager.Postazione != TipoPostazione.Dirigente) page.ToolbarItems.Clear();
        }

        private static async Task ClearPopRootAsync(Page page)
        {
            foreach (var pop in page.Navigation.NavigationStack)
            {
                if (pop is ICleanUp clear) clear.CleanUp();
                else if (pop is TabbedPage tab)
                {
                    foreach(var child in tab.Children)
                    {
                        if (child is ICleanUp clearChild) clearChild.CleanUp();
                    }
                }
            }
            await page.Navigation.PopToRootAsync();
        }

        /// <summary>
        /// Tabbed pages are searched one level deep only. Cleanup runs while the pages are still on
        /// the stack, before they are popped.
        /// </summary>
        public static async Task GoRootAsync(this Page page)
        {
            foreach (var pop in page.Navigation.NavigationStack)
            {
                if (pop is ICleanUp clear) clear.CleanUp();
                else if (pop is TabbedPage tab)
                {
                    foreach (var child in tab.Children)
                    {
                        if (child is ICleanUp clearChild) clearChild.CleanUp();
                    }
                }
            }
            await page.Navigation.PopToRootAsync();
        }
    }
}
