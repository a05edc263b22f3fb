/*
 * Shows a record's customer or supplier code and, in reverse, turns typed text back into a
 * customer or supplier link on that same record. Convert accepts four record types. For each one
 * it picks the Clienti or Fornitori list from a causale or flag on the record and returns the
 * matching entry's CodiceCliente. Each Convert call also stores the record in the field for its
 * type. ConvertBack edits and returns that stored record, so it returns null for a type until
 * Convert has seen a record of that type on this converter instance, and it always works on the
 * record most recently passed to Convert.
 */
using System;
using System.Linq;
using MelleZo.Models;
using MelleZo.Util;
using Xamarin.Forms;

namespace MelleZo.Converters
{
    class ArriviFornitoreConverter : IValueConverter
    {
        /// <summary>
        /// Last record of each type passed to Convert; ConvertBack writes the resolved id or entry
        /// into it and returns it.
        /// </summary>
        private Arrivo _arrivo = null;
        private Pesata _peso = null;
        private PrimaNotaItem _primanota = null;
        private Pagamento _pago = null;

        /// <summary>
        /// Dispatch uses the exact runtime type, so a subclass of any of the four types, or any
        /// other value, gives an empty string; a missing or unmatched entry also gives an empty
        /// string through the null-conditional chain.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) return "";
            else if (value.GetType() == typeof(Arrivo))
            {
                this._arrivo = value as Arrivo;
                if (this._arrivo == null) return "";
                else
                {
                    MelleZo.Models.Fornitore f;
                    // For a Reso the IdFornitore field holds a customer id, so the lookup goes to
                    // Clienti; every other causale looks in Fornitori.
                    if (this._arrivo.Causale == CausaleArrivo.Reso)
                    {
                        var c = AppManager.Clienti.Items.FirstOrDefault(o => o.Id == _arrivo.IdFornitore);
                        return c?.CodiceCliente ?? "";
                    }
                    else {                        
                        f = AppManager.Fornitori.Items.FirstOrDefault(o => o.Id == _arrivo.IdFornitore);
                        return f?.CodiceCliente ?? "";
                    }                    
                }
            }
            else if (value.GetType() == typeof(Pesata))
            {
                this._peso = value as Pesata;
                // Deperimento and ResoAlFornitore get fixed labels instead of a code; any other
                // causale resolves IdCliente against Clienti.
                if (this._peso == null) return "";
                else if (this._peso.Causale == CausalePesata.Deperimento) return "DEPERIMENTO";
                else if (this._peso.Causale == CausalePesata.ResoAlFornitore) return "RESO AL FORNITORE";
                else
                {
                    if (this._peso.Causale == CausalePesata.ResoAlFornitore)
                    {
                        var fi = AppManager.Fornitori.Items.FirstOrDefault(o => o.Id == _peso.IdCliente);
                        return fi?.CodiceCliente ?? "";                        
                    }
                    else
                    {
                        var cli = AppManager.Clienti.Items.FirstOrDefault(o => o.Id == _peso.IdCliente);
                        return cli?.CodiceCliente ?? "";
                    }
                }
            }
            else if (value.GetType() == typeof(PrimaNotaItem))
            {
                this._primanota = value as PrimaNotaItem;
                if (this._primanota == null) return "";
                else
                {
                    // IsCliente picks the list: true searches Clienti, false searches Fornitori,
                    // and both match on the Id of the object held in Fornitore.
                    if (!this._primanota.IsCliente)
                    {
                        var fi = AppManager.Fornitori.Items.FirstOrDefault(o => o.Id == _primanota.Fornitore?.Id);
                        return fi?.CodiceCliente ?? "";
                    }
                    else
                    {
                        var cli = AppManager.Clienti.Items.FirstOrDefault(o => o.Id == _primanota.Fornitore?.Id);
                        return cli?.CodiceCliente ?? "";
                    }
                }
            }
            else if (value.GetType() == typeof(Pagamento))
            {
                this._pago = value as Pagamento;
                if (this._pago == null) return "";
                else
                {
                    // IsDocUscita true searches Clienti, false searches Fornitori.
                    if (!this._pago.IsDocUscita)
                    {
                        var fi = AppManager.Fornitori.Items.FirstOrDefault(o => o.Id == _pago.Fornitore?.Id);
                        return fi?.CodiceCliente ?? "";
                    }
                    else
                    {
                        var cli = AppManager.Clienti.Items.FirstOrDefault(o => o.Id == _pago.Fornitore?.Id);
                        return cli?.CodiceCliente ?? "";
                    }
                }
            }
            else
                return "";
            
        }
        

        /// <summary>
        /// The branch comes from targetType, not from value, and works on the record stored by
        /// Convert; an empty string clears the link and returns the record, while an unknown
        /// targetType or no stored record returns null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType == typeof(Arrivo))
            {
                if (this._arrivo == null) return null;
                else
                {
                    // Most branches resolve in two stages: first an active entry whose
                    // CodiceCliente equals the padded code, then the first active entry whose
                    // Nome, Tag or NomeReferente contains the raw input, compared in lower case.
                    // Only entries with Attivo set are ever chosen.
                    var codice = value.ToString();
                    if (string.IsNullOrEmpty(codice))
                    {
                        this._arrivo.IdFornitore = null;
                        return this._arrivo;
                    }
                    if (codice.Length < 8)
                    {
                        if (this._arrivo.Causale == CausaleArrivo.Reso) this._arrivo.IdFornitore = null;
                        else this._arrivo.IdFornitore = null;
                        // Short inputs are zero-padded to seven characters so a typed number
                        // matches a stored code: "42" becomes "0000042"; a seven-character input
                        // is unchanged and inputs of eight or more characters are used as typed.
                        codice = codice.PadLeft(7, '0');
                    }
                    if (this._arrivo.Causale == CausaleArrivo.Reso)
                    {                        
                        var cli = AppManager.Clienti.Items.FirstOrDefault(o => o.Attivo && o.CodiceCliente == codice);
                        // The fallback uses the unpadded input, so typing "mar" can match a Nome
                        // such as "Il Mare" even though the padded "0000mar" matched no code.
                        if (cli == null) cli = AppManager.Clienti.Items.FirstOrDefault(o => o.Attivo && ((o.Nome ?? "").ToLower().Contains(value.ToString().ToLower()) || (!string.IsNullOrEmpty(o.Tag) && o.Tag.ToLower().Contains(value.ToString().ToLower())) || (!string.IsNullOrEmpty(o.NomeReferente) && o.NomeReferente.ToLower().Contains(value.ToString().ToLower()))));
                        // If neither stage finds an entry, IdFornitore becomes null, so unmatched
                        // text clears the previous link.
                        this._arrivo.IdFornitore = cli?.Id;
                    }
                    else
                    {                        
                        var fi = AppManager.Fornitori.Items.FirstOrDefault(o => o.Attivo && o.CodiceCliente == codice);
                        if (fi == null) fi = AppManager.Fornitori.Items.FirstOrDefault(o => o.Attivo && ((o.Nome ?? "").ToLower().Contains(value.ToString().ToLower()) || (!string.IsNullOrEmpty(o.Tag) && o.Tag.ToLower().Contains(value.ToString().ToLower())) || (!string.IsNullOrEmpty(o.NomeReferente) && o.NomeReferente.ToLower().Contains(value.ToString().ToLower()))));
                        this._arrivo.IdFornitore = fi?.Id;
                    }
                    return this._arrivo;
                }
            }
            else if (targetType == typeof(Pesata))
            {
                if (this._peso == null) return null;
                else
                {
                    var codice = value.ToString();
                    if (string.IsNullOrEmpty(codice))
                    {
                        this._peso.IdCliente = null;
                        return this._peso;
                    }
                    if (codice.Length < 8) codice = codice.PadLeft(7, '0');
                    // A ResoAlFornitore weighing links to a supplier; every other causale links to
                    // a customer, both through IdCliente.
                    if (this._peso.Causale == CausalePesata.ResoAlFornitore)
                    {
                        var fi = AppManager.Fornitori.Items.FirstOrDefault(o => o.Attivo && o.CodiceCliente == codice);
                        if (fi == null) fi = AppManager.Fornitori.Items.FirstOrDefault(o => o.Attivo && (o.CodiceCliente == codice || (o.Nome ?? "").ToLower().Contains(value.ToString().ToLower()) || (!string.IsNullOrEmpty(o.Tag) && o.Tag.ToLower().Contains(value.ToString().ToLower())) || (!string.IsNullOrEmpty(o.NomeReferente) && o.NomeReferente.ToLower().Contains(value.ToString().ToLower()))));
                        this._peso.IdCliente = fi?.Id;
                    }
                    else
                    {
                        // Any input containing "254/" is replaced by the fixed code "0000254"
                        // before the customer lookup; the name fallback still uses the original
                        // input.
                        if (codice.Contains("254/")) codice = "0000254";
                        var cli = AppManager.Clienti.Items.FirstOrDefault(o => o.Attivo && o.CodiceCliente == codice);
                        if (cli == null) cli = AppManager.Clienti.Items.FirstOrDefault(o => o.Attivo && ((o.Nome ?? "").ToLower().Contains(value.ToString().ToLower()) || (!string.IsNullOrEmpty(o.Tag) && o.Tag.ToLower().Contains(value.ToString().ToLower())) || (!string.IsNullOrEmpty(o.NomeReferente) && o.NomeReferente.ToLower().Contains(value.ToString().ToLower()))));
                        this._peso.IdCliente = cli?.Id;
                    }
                    return this._peso;
                }
            }
            else if (targetType == typeof(PrimaNotaItem))
            {
                if (this._primanota == null) return null;
                else
                {
                    var codice = value.ToString();
                    if (string.IsNullOrEmpty(codice)) {
                        this._primanota.Fornitore = null;
                        return this._primanota;
                    }
                    if (codice.Length < 8)
                        codice = codice.PadLeft(7, '0');
                    // Here the whole matched entry, not its id, is written to Fornitore, and
                    // IsCliente decides whether that entry comes from Fornitori or Clienti.
                    if (!this._primanota.IsCliente)
                    {
                        var fi = AppManager.Fornitori.Items.FirstOrDefault(o => o.Attivo && o.CodiceCliente == codice);
                        if (fi == null) fi = AppManager.Fornitori.Items.FirstOrDefault(o => o.Attivo && (o.CodiceCliente == codice || (o.Nome ?? "").ToLower().Contains(value.ToString().ToLower()) || (!string.IsNullOrEmpty(o.Tag) && o.Tag.ToLower().Contains(value.ToString().ToLower())) || (!string.IsNullOrEmpty(o.NomeReferente) && o.NomeReferente.ToLower().Contains(value.ToString().ToLower()))));
                        this._primanota.Fornitore = fi;
                    }
                    else
                    {                        
                        var cli = AppManager.Clienti.Items.FirstOrDefault(o => o.Attivo && o.CodiceCliente == codice);
                        if (cli == null) cli = AppManager.Clienti.Items.FirstOrDefault(o => o.Attivo && ((o.Nome ?? "").ToLower().Contains(value.ToString().ToLower()) || (!string.IsNullOrEmpty(o.Tag) && o.Tag.ToLower().Contains(value.ToString().ToLower())) || (!string.IsNullOrEmpty(o.NomeReferente) && o.NomeReferente.ToLower().Contains(value.ToString().ToLower()))));
                        this._primanota.Fornitore = cli;
                    }
                    return this._primanota;
                }
            }
            else if (targetType == typeof(Pagamento))
            {
                if (this._pago == null) return null;
                else
                {
                    var codice = value.ToString().ToLower();
                    if (string.IsNullOrEmpty(codice)) {
                        _pago.Fornitore = null;
                        return this._pago;
                    }
                    if (codice.Length < 8)
                        codice = codice.PadLeft(7, '0');
                    // A single search matches either code or name together and returns the first
                    // active entry in list order that satisfies either, so a name match earlier in
                    // the list wins over an exact code match later; Tag and NomeReferente are not
                    // searched.
                    if (!this._pago.IsDocUscita)
                    {
                        var fi = AppManager.Fornitori.Items.FirstOrDefault(o => o.Attivo && (o.CodiceCliente == codice || (o.Nome ?? "").ToLower().Contains(value.ToString().ToLower())));
                        _pago.Fornitore = fi;
                    }
                    else
                    {
                        var cli = AppManager.Clienti.Items.FirstOrDefault(o => o.Attivo && (o.CodiceCliente == codice || (o.Nome ?? "").ToLower().Contains(value.ToString().ToLower())));
                        _pago.Fornitore = cli;
                    }
                    return this._pago;                    
                }
            }
            else return null;
        }
    }
}
