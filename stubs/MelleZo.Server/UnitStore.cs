// Stand-in for the MelleZo REST persistence server: the persist-unit DTO and its SQLite storage (one table per unit Name).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MelleZo.Server
{
    // The app's PersistUnit as it travels in JSON (Status: 0 Unspecified, 1 Unmodified, 2 New, 3 Updated, 4 Deleted).
    public class Unit
    {
        public int Type { get; set; }
        public int Status { get; set; }
        public string Name { get; set; }
        public int Id { get; set; }
        public int IdReference { get; set; }
        public JToken Reference { get; set; }
        public bool Lockable { get; set; }
        public Guid Uid { get; set; }
        public string Version { get; set; }
        public string UserNameLock { get; set; }
        public string MachineNameLock { get; set; }
        public byte[] Blob { get; set; }
        public bool UseTransaction { get; set; }
        public List<FieldInfo> FieldsInfo { get; set; }
        public DateTime LastMod { get; set; }
        public Dictionary<string, JToken> FieldsValue { get; set; }
    }

    public class FieldInfo
    {
        public string Name { get; set; }
        public JToken Tipo { get; set; }
        public int Length { get; set; }
        public bool NotNull { get; set; }
    }

    public class UnitStore
    {
        private static readonly string[] FixedColumns = { "Id", "IdReference", "Uid", "BlobData", "Version", "MachineNameLock", "UserNameLock", "LastMod" };
        private const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";
        private readonly string _connectionString;
        private readonly object _lock = new object();

        public UnitStore(string dbPath)
        {
            _connectionString = new SqliteConnectionStringBuilder { DataSource = dbPath, Mode = SqliteOpenMode.ReadWriteCreate, Pooling = false }.ToString();
        }

        private T WithConnection<T>(Func<SqliteConnection, T> work)
        {
            lock (_lock)
            {
                using (SqliteConnection conn = new SqliteConnection(_connectionString))
                {
                    conn.Open();
                    return work(conn);
                }
            }
        }

        // CHECKPU: create the table, or add the FieldsInfo columns it lacks.
        public void EnsureTable(Unit pu)
        {
            WithConnection(conn => { EnsureTable(conn, pu); return 0; });
        }

        public List<Unit> ListUid(Unit pu, string idOperator)
        {
            return WithConnection(conn =>
            {
                EnsureTable(conn, pu);
                string sql = "SELECT Id, Uid, LastMod, UserNameLock, Version FROM " + Quote(pu.Name) + " WHERE (UserNameLock IS NULL OR UserNameLock = '')";
                if (idOperator != null) sql += " AND Id " + idOperator + " @ref";
                List<Unit> list = new List<Unit>();
                using (SqliteCommand cmd = new SqliteCommand(sql + " ORDER BY Id", conn))
                {
                    cmd.Parameters.AddWithValue("@ref", pu.IdReference);
                    using (SqliteDataReader r = cmd.ExecuteReader())
                        while (r.Read())
                            list.Add(new Unit
                            {
                                Name = pu.Name,
                                Status = 1,
                                Id = r.GetInt32(0),
                                Uid = r.IsDBNull(1) ? Guid.Empty : Guid.Parse(r.GetString(1)),
                                LastMod = ParseDate(r.GetValue(2)),
                                UserNameLock = r.IsDBNull(3) ? null : r.GetString(3),
                                Version = r.IsDBNull(4) ? null : r.GetString(4)
                            });
                }
                return list;
            });
        }

        public Unit Save(Unit pu)
        {
            if (pu.Status != 2 && pu.Status != 3)
                throw new ServerHost.BadRequestException("Status " + pu.Status + " is not admissible for a save");
            return WithConnection(conn =>
            {
                Dictionary<string, string> columns = EnsureTable(conn, pu);
                if (pu.Uid == Guid.Empty) pu.Uid = Guid.NewGuid();
                string uid = pu.Uid.ToString("D");
                DateTime now = Truncate(DateTime.Now);
                bool inserted = false;

                if (pu.Status == 3)
                {
                    pu.LastMod = now;
                    using (SqliteCommand cmd = conn.CreateCommand())
                    {
                        string sets = "BlobData = @blob, Version = @version, UserNameLock = @user, MachineNameLock = @machine, LastMod = @lastmod";
                        foreach (KeyValuePair<string, object> f in FieldValues(pu, columns, cmd))
                            sets += ", " + Quote(f.Key) + " = " + f.Value;
                        cmd.CommandText = "UPDATE " + Quote(pu.Name) + " SET " + sets + " WHERE Uid = @uid";
                        AddCommon(cmd, pu, uid);
                        inserted = cmd.ExecuteNonQuery() > 0;
                    }
                }
                else
                {
                    pu.LastMod = pu.LastMod == default(DateTime) ? now : Truncate(Local(pu.LastMod));
                }

                if (!inserted)
                {
                    using (SqliteCommand cmd = conn.CreateCommand())
                    {
                        string names = "IdReference, Uid, BlobData, Version, MachineNameLock, UserNameLock, LastMod";
                        string values = "@idref, @uid, @blob, @version, @machine, @user, @lastmod";
                        foreach (KeyValuePair<string, object> f in FieldValues(pu, columns, cmd))
                        {
                            names += ", " + Quote(f.Key);
                            values += ", " + f.Value;
                        }
                        cmd.CommandText = "INSERT INTO " + Quote(pu.Name) + " (" + names + ") VALUES (" + values + ")";
                        AddCommon(cmd, pu, uid);
                        cmd.Parameters.AddWithValue("@idref", pu.IdReference);
                        cmd.ExecuteNonQuery();
                    }
                }

                using (SqliteCommand cmd = new SqliteCommand("SELECT Id FROM " + Quote(pu.Name) + " WHERE Uid = @uid ORDER BY Id DESC LIMIT 1", conn))
                {
                    cmd.Parameters.AddWithValue("@uid", uid);
                    pu.Id = Convert.ToInt32(cmd.ExecuteScalar());
                }
                pu.Status = 1;
                pu.FieldsInfo = null;
                pu.Reference = null;
                return pu;
            });
        }

        public Unit Read(string name, Guid uid)
        {
            List<Unit> found = Select(name, "Uid = @uid", cmd => cmd.Parameters.AddWithValue("@uid", uid.ToString("D")));
            return found.Count > 0 ? found[0] : new Unit { Name = name, Uid = uid };
        }

        // Rows matching a SQL where clause (empty: all rows), ordered by Id.
        public List<Unit> ReadWhere(string name, string where)
        {
            if (string.IsNullOrWhiteSpace(where)) return Select(name, null, null);
            // '2026-1-5' -> '2026-01-05': dates are stored as zero-padded text.
            where = Regex.Replace(where, @"'(\d{4})-(\d{1,2})-(\d{1,2})(?=[' T])",
                m => "'" + m.Groups[1].Value + "-" + m.Groups[2].Value.PadLeft(2, '0') + "-" + m.Groups[3].Value.PadLeft(2, '0'));
            return Select(name, where, null);
        }

        // Rows where each given field equals the given value.
        public List<Unit> ReadFields(string name, JObject fields)
        {
            Dictionary<string, string> columns = WithConnection(conn => Columns(conn, name));
            if (columns.Count == 0) return new List<Unit>();
            List<string> terms = new List<string>();
            List<object> values = new List<object>();
            foreach (JProperty p in fields.Properties())
            {
                if (!columns.TryGetValue(p.Name, out string type))
                    throw new InvalidOperationException("no such column: " + p.Name);
                terms.Add(Quote(p.Name) + " = @p" + values.Count);
                values.Add(ToDb(p.Value, type));
            }
            return Select(name, terms.Count == 0 ? null : string.Join(" AND ", terms), cmd =>
            {
                for (int i = 0; i < values.Count; i++) cmd.Parameters.AddWithValue("@p" + i, values[i]);
            });
        }

        public void Delete(string name, Guid uid)
        {
            WithConnection(conn =>
            {
                if (Columns(conn, name).Count == 0) return 0;
                using (SqliteCommand cmd = new SqliteCommand("DELETE FROM " + Quote(name) + " WHERE Uid = @uid", conn))
                {
                    cmd.Parameters.AddWithValue("@uid", uid.ToString("D"));
                    return cmd.ExecuteNonQuery();
                }
            });
        }

        private List<Unit> Select(string name, string where, Action<SqliteCommand> parameters)
        {
            return WithConnection(conn =>
            {
                List<Unit> list = new List<Unit>();
                if (Columns(conn, name).Count == 0) return list;
                string sql = "SELECT * FROM " + Quote(name) + (where == null ? "" : " WHERE (" + where + ")") + " ORDER BY Id";
                using (SqliteCommand cmd = new SqliteCommand(sql, conn))
                {
                    parameters?.Invoke(cmd);
                    using (SqliteDataReader r = cmd.ExecuteReader())
                        while (r.Read())
                            list.Add(FromRow(r, name));
                }
                return list;
            });
        }

        private static Unit FromRow(SqliteDataReader r, string name)
        {
            Unit pu = new Unit { Name = name, Status = 1, FieldsValue = new Dictionary<string, JToken>() };
            for (int i = 0; i < r.FieldCount; i++)
            {
                if (r.IsDBNull(i)) continue;
                object v = r.GetValue(i);
                switch (r.GetName(i).ToLowerInvariant())
                {
                    case "id": pu.Id = Convert.ToInt32(v); break;
                    case "idreference": pu.IdReference = Convert.ToInt32(v); break;
                    case "uid": pu.Uid = Guid.Parse(v.ToString()); break;
                    case "blobdata": pu.Blob = v as byte[]; break;
                    case "version": pu.Version = v.ToString(); break;
                    case "machinenamelock": pu.MachineNameLock = v.ToString(); break;
                    case "usernamelock": pu.UserNameLock = v.ToString(); break;
                    case "lastmod": pu.LastMod = ParseDate(v); break;
                    default:
                        bool isDate = string.Equals(r.GetDataTypeName(i), "DATETIME", StringComparison.OrdinalIgnoreCase);
                        pu.FieldsValue[r.GetName(i)] = isDate ? new JValue(ParseDate(v)) : JToken.FromObject(v);
                        break;
                }
            }
            return pu;
        }

        // Returns the table's columns (name -> declared type), creating the table or adding missing FieldsInfo columns.
        private static Dictionary<string, string> EnsureTable(SqliteConnection conn, Unit pu)
        {
            Dictionary<string, string> columns = Columns(conn, pu.Name);
            List<FieldInfo> fields = pu.FieldsInfo ?? new List<FieldInfo>();
            if (columns.Count == 0)
            {
                string sql = "CREATE TABLE " + Quote(pu.Name) + " (Id INTEGER PRIMARY KEY AUTOINCREMENT, IdReference INTEGER, Uid TEXT, BlobData BLOB, Version TEXT, MachineNameLock TEXT, UserNameLock TEXT";
                HashSet<string> seen = new HashSet<string>(FixedColumns, StringComparer.OrdinalIgnoreCase);
                foreach (FieldInfo f in fields)
                    if (!string.IsNullOrEmpty(f?.Name) && seen.Add(f.Name))
                        sql += ", " + Quote(f.Name) + " " + SqlType(f.Tipo);
                Execute(conn, sql + ", LastMod DATETIME)");
            }
            else
            {
                foreach (FieldInfo f in fields)
                    if (!string.IsNullOrEmpty(f?.Name) && !columns.ContainsKey(f.Name))
                    {
                        Execute(conn, "ALTER TABLE " + Quote(pu.Name) + " ADD COLUMN " + Quote(f.Name) + " " + SqlType(f.Tipo));
                        columns[f.Name] = SqlType(f.Tipo);
                    }
                return columns;
            }
            return Columns(conn, pu.Name);
        }

        private static Dictionary<string, string> Columns(SqliteConnection conn, string table)
        {
            Dictionary<string, string> columns = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            using (SqliteCommand cmd = new SqliteCommand("SELECT name, type FROM pragma_table_info(@t)", conn))
            {
                cmd.Parameters.AddWithValue("@t", table ?? "");
                using (SqliteDataReader r = cmd.ExecuteReader())
                    while (r.Read())
                        columns[r.GetString(0)] = r.IsDBNull(1) ? "" : r.GetString(1);
            }
            return columns;
        }

        // Adds a parameter per FieldsValue entry that names a non-fixed column; yields column -> parameter name.
        private static List<KeyValuePair<string, object>> FieldValues(Unit pu, Dictionary<string, string> columns, SqliteCommand cmd)
        {
            List<KeyValuePair<string, object>> list = new List<KeyValuePair<string, object>>();
            if (pu.FieldsValue == null) return list;
            HashSet<string> fixedCols = new HashSet<string>(FixedColumns, StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<string, JToken> kv in pu.FieldsValue)
            {
                if (fixedCols.Contains(kv.Key) || !columns.TryGetValue(kv.Key, out string type)) continue;
                string p = "@f" + list.Count;
                cmd.Parameters.AddWithValue(p, ToDb(kv.Value, type));
                list.Add(new KeyValuePair<string, object>(kv.Key, p));
            }
            return list;
        }

        private static void AddCommon(SqliteCommand cmd, Unit pu, string uid)
        {
            cmd.Parameters.AddWithValue("@uid", uid);
            cmd.Parameters.AddWithValue("@blob", (object)pu.Blob ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@version", (object)pu.Version ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@user", (object)pu.UserNameLock ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@machine", (object)pu.MachineNameLock ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@lastmod", pu.LastMod.ToString(DateFormat, CultureInfo.InvariantCulture));
        }

        private static object ToDb(JToken v, string type)
        {
            if (v == null || v.Type == JTokenType.Null || v.Type == JTokenType.Undefined) return DBNull.Value;
            string t = (type ?? "").ToUpperInvariant();
            if (t == "DATETIME")
            {
                DateTime d = v.Type == JTokenType.Date ? (DateTime)v
                    : DateTime.Parse(v.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                return Truncate(Local(d)).ToString(DateFormat, CultureInfo.InvariantCulture);
            }
            if (v.Type == JTokenType.Boolean) return (bool)v ? 1L : 0L;
            if (v.Type == JTokenType.Integer) return (long)v;
            if (v.Type == JTokenType.Float) return (double)v;
            if (v.Type == JTokenType.String)
            {
                string s = (string)v;
                if (t == "INTEGER" && long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out long l)) return l;
                if (t == "REAL" && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d)) return d;
                return s;
            }
            return v.ToString(Formatting.None);
        }

        // FieldsInfo.Tipo is a System.Type written as its assembly-qualified name.
        private static string SqlType(JToken tipo)
        {
            string name = tipo != null && tipo.Type == JTokenType.String ? (string)tipo : "";
            if (name.StartsWith("System.Nullable`1[[")) name = name.Substring("System.Nullable`1[[".Length);
            int comma = name.IndexOf(',');
            switch ((comma >= 0 ? name.Substring(0, comma) : name).Trim())
            {
                case "System.Int32": case "System.Int64": case "System.Boolean": return "INTEGER";
                case "System.Double": case "System.Decimal": case "System.Single": return "REAL";
                case "System.DateTime": return "DATETIME";
                default: return "TEXT";
            }
        }

        private static DateTime ParseDate(object v)
        {
            if (v is string s && DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d))
                return DateTime.SpecifyKind(d, DateTimeKind.Unspecified);
            return default(DateTime);
        }

        private static DateTime Local(DateTime d)
        {
            return d.Kind == DateTimeKind.Utc ? d.ToLocalTime() : d;
        }

        private static DateTime Truncate(DateTime d)
        {
            return DateTime.SpecifyKind(new DateTime(d.Ticks - d.Ticks % TimeSpan.TicksPerMillisecond), DateTimeKind.Unspecified);
        }

        private static void Execute(SqliteConnection conn, string sql)
        {
            using (SqliteCommand cmd = new SqliteCommand(sql, conn))
                cmd.ExecuteNonQuery();
        }

        private static string Quote(string name)
        {
            return "\"" + (name ?? "").Replace("\"", "\"\"") + "\"";
        }
    }
}
