/*
 * Reads and writes electronic invoices and their status messages through a REST persistence
 * adapter. Each item is stored as a serialized blob inside a named persist unit, with a few
 * indexed fields beside it. Init creates the adapter and builds the two field schemas, and it must
 * run first because the other unit methods use RestAdapter and those lists. A read or save builds
 * a PersistUnit, usually named from a VAT identifier via GetIdIVA, and most pass it through the
 * adapter's "CHECKPU" special command before reading with a filter string or saving. Filter values
 * go through EscapeValue, and blobs are turned back into objects by Serializzatore.
 */
using MelleZo;
using MelleZo.Models.eFatture;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NovaEFatture
{
    public static class Manager
    {
        /// <summary>
        /// Shared adapter set by Init. It is null until then, so any unit method called earlier
        /// fails on it.
        /// </summary>
        public static MelleZo.Persist.IAdapter RestAdapter;
        /// <summary>
        /// Schema of the ten indexed fields used for document units named SDI_Documents_ followed
        /// by a VAT id.
        /// </summary>
        private static List<MelleZo.Persist.PersistFieldInfo> _infodoc;
        /// <summary>
        /// Schema for status-message units: the same ten document fields, preceded by
        /// DataComunicazione, Comunicazione and Stato, thirteen in all.
        /// </summary>
        private static List<MelleZo.Persist.PersistFieldInfo> _info;


        /// <summary>
        /// Each call replaces the adapter and both schemas. The server address comes from
        /// AppManager.IP_EFatture on fixed port 8046, under the NovaSDIService REST path.
        /// </summary>
        public static void Init()
        {
            RestAdapter = new MelleZo.Persist.RestAdapter();
            RestAdapter.Init($"http://{AppManager.IP_EFatture}:{8046}/NovaSDIService/rest/");
            
            // pfi is reassigned to a new object before each Add, so every list entry is a separate
            // PersistFieldInfo and setting one name does not overwrite another.
            _infodoc = new List<MelleZo.Persist.PersistFieldInfo>();
            MelleZo.Persist.PersistFieldInfo pfi = new MelleZo.Persist.PersistFieldInfo();
            pfi.Name = "CodiceIVACliente";
            pfi.Tipo = typeof(string);
            _infodoc.Add(pfi);
            pfi = new MelleZo.Persist.PersistFieldInfo();
            pfi.Name = "CodiceIVAFornitore";
            pfi.Tipo = typeof(string);
            _infodoc.Add(pfi);
            pfi = new MelleZo.Persist.PersistFieldInfo();
            pfi.Name = "NumeroDocumento";
            pfi.Tipo = typeof(string);
            _infodoc.Add(pfi);
            pfi = new MelleZo.Persist.PersistFieldInfo();
            pfi.Name = "AnnoDocumento";
            pfi.Tipo = typeof(Int32);
            _infodoc.Add(pfi);
            pfi = new MelleZo.Persist.PersistFieldInfo();
            pfi.Name = "DataDocumento";
            pfi.Tipo = typeof(DateTime);
            _infodoc.Add(pfi);
            pfi = new MelleZo.Persist.PersistFieldInfo();
            pfi.Name = "IdDocumento";
            pfi.Tipo = typeof(string);
            _infodoc.Add(pfi);
            pfi = new MelleZo.Persist.PersistFieldInfo();
            pfi.Name = "TipoDocumento";
            pfi.Tipo = typeof(string);
            _infodoc.Add(pfi);
            pfi = new MelleZo.Persist.PersistFieldInfo();
            pfi.Name = "SupportoInvio";
            pfi.Tipo = typeof(string);
            _infodoc.Add(pfi);
            pfi = new MelleZo.Persist.PersistFieldInfo();
            pfi.Name = "NomeFile";
            pfi.Tipo = typeof(string);
            _infodoc.Add(pfi);
            pfi = new MelleZo.Persist.PersistFieldInfo();
            pfi.Name = "IdentificativoSdI";
            pfi.Tipo = typeof(string);
            _infodoc.Add(pfi);

            // After the three message fields, the order and names match the document schema, so
            // both unit kinds index IdDocumento and the VAT codes under the same field names.
            _info = new List<MelleZo.Persist.PersistFieldInfo>();
            pfi = new MelleZo.Persist.PersistFieldInfo();
            pfi.Name = "DataComunicazione";
            pfi.Tipo = typeof(DateTime);
            _info.Add(pfi);
            pfi = new MelleZo.Persist.PersistFieldInfo();
            pfi.Name = "Comunicazione";
            pfi.Tipo = typeof(string);
            _info.Add(pfi);
            pfi = new MelleZo.Persist.PersistFieldInfo();
            pfi.Name = "Stato";
            pfi.Tipo = typeof(string);
            _info.Add(pfi);
            pfi = new MelleZo.Persist.PersistFieldInfo();
            pfi.Name = "CodiceIVACliente";
            pfi.Tipo = typeof(string);
            _info.Add(pfi);
            pfi = new MelleZo.Persist.PersistFieldInfo();
            pfi.Name = "CodiceIVAFornitore";
            pfi.Tipo = typeof(string);
            _info.Add(pfi);
            pfi = new MelleZo.Persist.PersistFieldInfo();
            pfi.Name = "NumeroDocumento";
            pfi.Tipo = typeof(string);
            _info.Add(pfi);
            pfi = new MelleZo.Persist.PersistFieldInfo();
            pfi.Name = "AnnoDocumento";
            pfi.Tipo = typeof(Int32);
            _info.Add(pfi);
            pfi = new MelleZo.Persist.PersistFieldInfo();
            pfi.Name = "DataDocumento";
            pfi.Tipo = typeof(DateTime);
            _info.Add(pfi);
            pfi = new MelleZo.Persist.PersistFieldInfo();
            pfi.Name = "IdDocumento";
            pfi.Tipo = typeof(string);
            _info.Add(pfi);
            pfi = new MelleZo.Persist.PersistFieldInfo();
            pfi.Name = "TipoDocumento";
            pfi.Tipo = typeof(string);
            _info.Add(pfi);
            pfi = new MelleZo.Persist.PersistFieldInfo();
            pfi.Name = "SupportoInvio";
            pfi.Tipo = typeof(string);
            _info.Add(pfi);
            pfi = new MelleZo.Persist.PersistFieldInfo();
            pfi.Name = "NomeFile";
            pfi.Tipo = typeof(string);
            _info.Add(pfi);
            pfi = new MelleZo.Persist.PersistFieldInfo();
            pfi.Name = "IdentificativoSdI";
            pfi.Tipo = typeof(string);
            _info.Add(pfi);
        }

        /// <summary>
        /// Returns the status messages stored in the unit called name whose IdDocumento equals
        /// idDocumento. The caller supplies the unit name, unlike the document methods, which
        /// derive it from a VAT id.
        /// </summary>
        public static async Task<List<SDI_Comunicazione>> GetComunicazioniFatturaAsync(string name, string idDocumento)
        {
            try
            {
                MelleZo.Persist.PersistUnit pusarch = new MelleZo.Persist.PersistUnit();
                pusarch.Name = name;
                pusarch.FieldsInfo = _info;
                // The name and thirteen-field schema go through CHECKPU before the read, the same
                // order the other unit methods use before accessing a unit.
                await RestAdapter.ExecuteSpecialAsync("CHECKPU", pusarch);

                // The id is embedded as a quoted literal, so EscapeValue doubles any apostrophe
                // first: AB'12 becomes AB''12.
                List<MelleZo.Persist.PersistUnit> units = await RestAdapter.ReadListAsync(pusarch, $"IdDocumento = '{EscapeValue(idDocumento)}'");
                List<SDI_Comunicazione> lista = new List<SDI_Comunicazione>();
                // Rows with a null or empty blob are skipped. The result can therefore be shorter
                // than the number of matching rows, and it is empty when nothing matches.
                foreach (MelleZo.Persist.PersistUnit unit in units)
                    if (unit.Blob != null && unit.Blob.Length > 0)
                        lista.Add(MelleZo.Serializzatore<SDI_Comunicazione>.Deserializza(unit.Blob, true));
                return lista;
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        public static async Task<List<SDI_Documento>> ListaFattureAperte(string piva)
        {
            try
            {
                return await Task.FromResult(new List<SDI_Documento>());
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        public static async Task<List<SDI_Documento>> ListaFattureConcluse(string piva)
        {
            try
            {
                return await Task.FromResult(new List<SDI_Documento>());

            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Reads every document in unit SDI_Documents_ plus piva whose CodiceIVACliente equals
        /// piva. piva must be in the country-plus-code form that GetIdIVA produces for both the
        /// name and the filter to match, such as IT01234567890.
        /// </summary>
        public static async Task<List<SDI_Documento>> RiceviFattureFornitoriNuove(string piva)
        {
            try
            {
                MelleZo.Persist.PersistUnit pusarch = new MelleZo.Persist.PersistUnit();
                pusarch.Name = $"SDI_Documents_{piva}";
                pusarch.FieldsInfo = _infodoc;
                await RestAdapter.ExecuteSpecialAsync("CHECKPU", pusarch);

                List<MelleZo.Persist.PersistUnit> units = await RestAdapter.ReadListAsync(pusarch, $"CodiceIVACliente = '{EscapeValue(piva)}'");
                List<SDI_Documento> lista = new List<SDI_Documento>();
                // Same rule as for messages: units without blob data are skipped rather than
                // deserialized.
                foreach (MelleZo.Persist.PersistUnit unit in units)
                    if (unit.Blob != null && unit.Blob.Length > 0)
                        lista.Add(MelleZo.Serializzatore<SDI_Documento>.Deserializza(unit.Blob, true));
                return lista;
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        /// <summary>
        /// Saves each invoice as a new unit keyed by its UidCode, in list order, awaiting each save
        /// before starting the next. An empty list makes no calls and still returns true. An
        /// exception from any call stops the loop, leaving earlier invoices already sent.
        /// </summary>
        public static async Task<bool> InviaFattureClientiNuove(List<SDI_Documento> lista_fatture)
        {
            foreach (SDI_Documento fattura in lista_fatture)
            {
                MelleZo.Persist.PersistUnit ptr = new MelleZo.Persist.PersistUnit();
                ptr.FieldsInfo = _infodoc;
                ptr.Uid = fattura.UidCode;
                ptr.Status = MelleZo.Persist.PersistUnitStatus.New;
                ptr.Blob = MelleZo.Serializzatore<SDI_Documento>.Serializza(fattura, true);
                // The unit name uses the supplier's (CedentePrestatore) VAT id, so all invoices
                // from one supplier go to the same SDI_Documents_ unit.
                ptr.Name = $"SDI_Documents_{GetIdIVA(fattura.Documento.FatturaElettronicaHeader.CedentePrestatore.DatiAnagrafici.IdFiscaleIVA)}";
                await RestAdapter.ExecuteSpecialAsync("CHECKPU", ptr);
                MelleZo.Hashtable h = new MelleZo.Hashtable();
                SDI_Documento _fattura = fattura as SDI_Documento;
                if (_fattura != null)
                {
                    // Only the first FatturaElettronicaBody is indexed. SupportoInvio and
                    // IdentificativoSdI, which are in the schema, are not given values here.
                    h.Add("CodiceIVACliente", GetIdIVA(_fattura.Documento.FatturaElettronicaHeader.CessionarioCommittente.DatiAnagrafici.IdFiscaleIVA));
                    h.Add("CodiceIVAFornitore", GetIdIVA(_fattura.Documento.FatturaElettronicaHeader.CedentePrestatore.DatiAnagrafici.IdFiscaleIVA));
                    h.Add("NumeroDocumento", _fattura.Documento.FatturaElettronicaBody[0].DatiGenerali.DatiGeneraliDocumento.Numero);
                    // AnnoDocumento is the Year of the same date stored in DataDocumento, as an
                    // Int32 to match its schema entry.
                    h.Add("AnnoDocumento", _fattura.Documento.FatturaElettronicaBody[0].DatiGenerali.DatiGeneraliDocumento.Data.Year);
                    h.Add("DataDocumento", _fattura.Documento.FatturaElettronicaBody[0].DatiGenerali.DatiGeneraliDocumento.Data);
                    h.Add("TipoDocumento", _fattura.Documento.FatturaElettronicaBody[0].DatiGenerali.DatiGeneraliDocumento.TipoDocumento);
                    h.Add("IdDocumento", _fattura.UidCode);
                    h.Add("NomeFile", _fattura.NomeFile);
                    ptr.FieldsValue = h;
                }
                MelleZo.Persist.PersistUnit ptrsaved = await RestAdapter.SaveAsync(ptr);

            }
            return await Task.FromResult(true);
        }
        /// <summary>
        /// Looks up one document by unit Uid rather than by filter, and returns null when the
        /// stored unit has no blob. fattura.Id must be a GUID string, because Guid.Parse throws
        /// FormatException otherwise.
        /// </summary>
        internal static async Task<SDI_Documento> GetFatturaAsync(eFattura fattura)
        {
            try
            {
                MelleZo.Persist.PersistUnit pusarch = new MelleZo.Persist.PersistUnit();
                pusarch.Uid = Guid.Parse(fattura.Id);
                // Built from the supplier VAT id, matching the unit name that
                // InviaFattureClientiNuove saves under.
                pusarch.Name = "SDI_Documents_" + GetIdIVA(fattura.Documento.FatturaElettronicaHeader.CedentePrestatore.DatiAnagrafici.IdFiscaleIVA);

                MelleZo.Persist.PersistUnit pusarchsaved = await RestAdapter.ReadAsync(pusarch);
                if (pusarchsaved.Blob != null && pusarchsaved.Blob.Length > 0)
                    return MelleZo.Serializzatore<SDI_Documento>.Deserializza(pusarchsaved.Blob, true);
                return null;
            }
            catch (Exception ex)
            {
                throw;
            }
        }


        public static async Task<bool> AccettaFatturaFornitore(eFattura fattura)
        {
            try
            {
                return await Task.FromResult(true);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        public static async Task<bool> RifiutaFatturaFornitore(eFattura fattura, string motivazione)
        {
            try
            {
                return await Task.FromResult(true);
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        /// <summary>
        /// Extension method that joins country and code with no separator: IdPaese IT and IdCodice
        /// 01234567890 give IT01234567890. The result is the suffix used in unit names and the
        /// value stored in the VAT fields.
        /// </summary>
        public static string GetIdIVA(this FatturaElettronica.Common.IdFiscaleIVA anagrafica)
        {
            return $"{anagrafica.IdPaese}{anagrafica.IdCodice}";
        }

        /// <summary>
        /// Doubles single quotes so the value stays inside one quoted filter literal. Null returns
        /// null, which string interpolation renders as an empty string.
        /// </summary>
        private static string EscapeValue(string value)
        {
            return value?.Replace("'", "''");
        }
    }
}
