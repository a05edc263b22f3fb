using System;
using System.Linq;
using MelleZo.Models;
using MelleZo.Util;
using Xamarin.Forms;

namespace MelleZo.Converters
{
    class ArriviFornitoreConverter : IValueConverter
    {
        private Arrivo _chino = null;
        private Pesata _peso = null;
        private PrimaNotaItem _primanota = null;
        private Pagamento _pago = null;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) return "";
            else if (value.GetType() == typeof(Arrivo))
            {
                this._chino = value as Arrivo;
                if (this._chino == null) return "";
                else
                {
                    MelleZo.Models.Fornitore f;
                    if (this._chino.Causale == CausaleArrivo.Reso)
                    {
                        var c = AppManager.Clienti.Items.FirstOrDefault(o => o.Id == _chino.IdFornitore);
                        return c?.CodiceCliente ?? "";
                    }
                    else {                        
                        f = AppManager.Fornitori.Items.FirstOrDefault(o => o.Id == _chino.IdFornitore);
                        return f?.CodiceCliente ?? "";
                    }                    
                }
            }
            else if (value.GetType() == typeof(Pesata))
            {
                this._peso = value as Pesata;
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
        

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType == typeof(Arrivo))
            {
                if (this._chino == null) return null;
                else
                {
                    var strozzo = value.ToString();
                    if (string.IsNullOrEmpty(strozzo))
                    {
                        this._chino.IdFornitore = null;
                        return this._chino;
                    }
                    if (strozzo.Length < 8)
                    {
                        if (this._chino.Causale == CausaleArrivo.Reso) this._chino.IdFornitore = null;
                        else this._chino.IdFornitore = null;
                        strozzo = strozzo.PadLeft(7, '0');
                    }
                    if (this._chino.Causale == CausaleArrivo.Reso)
                    {                        
                        var cli = AppManager.Clienti.Items.FirstOrDefault(o => o.Attivo && o.CodiceCliente == strozzo);
                        if (cli == null) cli = AppManager.Clienti.Items.FirstOrDefault(o => o.Attivo && ((o.Nome ?? "").ToLower().Contains(value.ToString().ToLower()) || (!string.IsNullOrEmpty(o.Tag) && o.Tag.ToLower().Contains(value.ToString().ToLower())) || (!string.IsNullOrEmpty(o.NomeReferente) && o.NomeReferente.ToLower().Contains(value.ToString().ToLower()))));
                        this._chino.IdFornitore = cli?.Id;
                    }
                    else
                    {                        
                        var fi = AppManager.Fornitori.Items.FirstOrDefault(o => o.Attivo && o.CodiceCliente == strozzo);
                        if (fi == null) fi = AppManager.Fornitori.Items.FirstOrDefault(o => o.Attivo && ((o.Nome ?? "").ToLower().Contains(value.ToString().ToLower()) || (!string.IsNullOrEmpty(o.Tag) && o.Tag.ToLower().Contains(value.ToString().ToLower())) || (!string.IsNullOrEmpty(o.NomeReferente) && o.NomeReferente.ToLower().Contains(value.ToString().ToLower()))));
                        this._chino.IdFornitore = fi?.Id;
                    }
                    return this._chino;
                }
            }
            else if (targetType == typeof(Pesata))
            {
                if (this._peso == null) return null;
                else
                {
                    var strozzo = value.ToString();
                    if (string.IsNullOrEmpty(strozzo))
                    {
                        this._peso.IdCliente = null;
                        return this._peso;
                    }
                    if (strozzo.Length < 8) strozzo = strozzo.PadLeft(7, '0');
                    if (this._peso.Causale == CausalePesata.ResoAlFornitore)
                    {
                        var fi = AppManager.Fornitori.Items.FirstOrDefault(o => o.Attivo && o.CodiceCliente == strozzo);
                        if (fi == null) fi = AppManager.Fornitori.Items.FirstOrDefault(o => o.Attivo && (o.CodiceCliente == strozzo || (o.Nome ?? "").ToLower().Contains(value.ToString().ToLower()) || (!string.IsNullOrEmpty(o.Tag) && o.Tag.ToLower().Contains(value.ToString().ToLower())) || (!string.IsNullOrEmpty(o.NomeReferente) && o.NomeReferente.ToLower().Contains(value.ToString().ToLower()))));
                        this._peso.IdCliente = fi?.Id;
                    }
                    else
                    {
                        if (strozzo.Contains("254/")) strozzo = "0000254";
                        var cli = AppManager.Clienti.Items.FirstOrDefault(o => o.Attivo && o.CodiceCliente == strozzo);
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
                    var strozzo = value.ToString();
                    if (string.IsNullOrEmpty(strozzo)) {
                        this._primanota.Fornitore = null;
                        return this._primanota;
                    }
                    if (strozzo.Length < 8)
                        strozzo = strozzo.PadLeft(7, '0');
                    if (!this._primanota.IsCliente)
                    {
                        var fi = AppManager.Fornitori.Items.FirstOrDefault(o => o.Attivo && o.CodiceCliente == strozzo);
                        if (fi == null) fi = AppManager.Fornitori.Items.FirstOrDefault(o => o.Attivo && (o.CodiceCliente == strozzo || (o.Nome ?? "").ToLower().Contains(value.ToString().ToLower()) || (!string.IsNullOrEmpty(o.Tag) && o.Tag.ToLower().Contains(value.ToString().ToLower())) || (!string.IsNullOrEmpty(o.NomeReferente) && o.NomeReferente.ToLower().Contains(value.ToString().ToLower()))));
                        this._primanota.Fornitore = fi;
                    }
                    else
                    {                        
                        var cli = AppManager.Clienti.Items.FirstOrDefault(o => o.Attivo && o.CodiceCliente == strozzo);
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
                    var strozzo = value.ToString().ToLower();
                    if (string.IsNullOrEmpty(strozzo)) {
                        _pago.Fornitore = null;
                        return this._pago;
                    }
                    if (strozzo.Length < 8)
                        strozzo = strozzo.PadLeft(7, '0');
                    if (!this._pago.IsDocUscita)
                    {
                        var fi = AppManager.Fornitori.Items.FirstOrDefault(o => o.Attivo && (o.CodiceCliente == strozzo || (o.Nome ?? "").ToLower().Contains(value.ToString().ToLower())));
                        _pago.Fornitore = fi;
                    }
                    else
                    {
                        var cli = AppManager.Clienti.Items.FirstOrDefault(o => o.Attivo && (o.CodiceCliente == strozzo || (o.Nome ?? "").ToLower().Contains(value.ToString().ToLower())));
                        _pago.Fornitore = cli;
                    }
                    return this._pago;                    
                }
            }
            else return null;
        }
    }
}
