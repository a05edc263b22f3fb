/*
 * Stores PersistUnit records in a local SQLite file, with one table per unit name. Each table
 * keeps the unit's payload in a BlobData column, next to columns for the reference id, Uid,
 * version, lock owners and last-modified time. Init must run first to open the connection. Every
 * operation then gets a command through GetCommand, which reopens the connection if it was closed.
 * Reads build a select, bind any Uid as a parameter and map rows back by column position through
 * FillPU or FillListPU, while CHECKPU creates a unit's table and SaveAsync picks insert or update
 * from the unit's Status.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace MelleZo.Persist
{
	public class LocalAdapter : IAdapter
	{
		/// <summary>
		/// Single connection shared by all commands; it stays null until Init runs, so any call
		/// made before Init fails inside GetCommand.
		/// </summary>
		SqliteConnection _connection;

		/// <summary>
		/// Maps CLR types to SQLite column type names; only Int32, Boolean, String, DateTime and
		/// byte arrays get a non-empty name.
		/// </summary>
		Dictionary<Type, string> typeMap = new Dictionary<Type, string>();

		public LocalAdapter()
		{

			typeMap[typeof(Byte)] = "";
			typeMap[typeof(SByte)] = "";
			typeMap[typeof(Int16)] = "";
			typeMap[typeof(UInt16)] = "";
			typeMap[typeof(Int32)] = "INTEGER";
			typeMap[typeof(UInt32)] = "";
			typeMap[typeof(Int64)] = "";
			typeMap[typeof(UInt64)] = "";
			typeMap[typeof(Single)] = "";
			typeMap[typeof(Double)] = "";
			typeMap[typeof(Decimal)] = "";
			typeMap[typeof(Boolean)] = "BOOL";
			typeMap[typeof(String)] = "TEXT";
			typeMap[typeof(Char)] = "";
			typeMap[typeof(Guid)] = "";
			typeMap[typeof(DateTime)] = "DATETIME";
			typeMap[typeof(DateTimeOffset)] = "";
			typeMap[typeof(Byte[])] = "BLOB";
		}

        public async Task<PersistUnit> Read(PersistUnit pu)
		{
			// The table name comes from the unit's Name, quoted by QuoteIdentifier, while the Uid
			// is bound as a Guid parameter rather than formatted into the text.
			string query_string = string.Format("select * from {0} where uid = @Uid", QuoteIdentifier(pu.Name));

			SqliteCommand comand = await GetCommand();

			comand.CommandText = query_string;
			comand.Parameters.Add(new SqliteParameter("@Uid", pu.Uid) { DbType = DbType.Guid });

			// If no row matches, FillPU returns the same unit untouched, so its Status and fields
			// keep whatever values they had before.
			return await FillPU(comand, pu);
		}

        public async Task<List<PersistUnit>> ExecuteSpecial(PersistUnit pu, string comando)
        {
			// Only CHECKPU does anything here, creating the unit's table when it is missing; the
			// result is null for every command.
			if (comando == "CHECKPU")
            {
				if (!await ExistPersistUnitRepository(pu))
					await CreatePersistUnitRepository(pu);
            }
			return null;
		}
		public async Task<List<PersistUnit>> ReadList(PersistUnit pu)
		{
			string query_string = string.Format("select * from {0}", QuoteIdentifier(pu.Name));
			// Filters are tried in order: a Reference object's Id wins, then a positive
			// IdReference, then a non-empty Uid, and with none of these all rows come back. For
			// example IdReference 5 with no Reference gives "select * from ... where idreference =
			// 5".
			if (pu.Reference != null)
				query_string += string.Format(" where idreference = {0}", pu.Reference.Id);
			else if (pu.IdReference > 0)
				query_string += string.Format(" where idreference = {0}", pu.IdReference);
			else if (pu.Uid != Guid.Empty)
				query_string += " where uid = @Uid";

			SqliteCommand comand = await GetCommand();

			comand.CommandText = query_string;
			// Only the Uid branch ends the query with @Uid, so the parameter is bound exactly when
			// that placeholder is in the text.
			if (query_string.EndsWith("@Uid"))
				comand.Parameters.Add(new SqliteParameter("@Uid", pu.Uid) { DbType = DbType.Guid });

			return await FillListPU(comand, pu);
		}

		/// <summary>
		/// Initializes the specified SQLite filename: ATTENZIONE NON UTILIZVABILE DALL'interfaccia IAdapter
		/// </summary>
		/// <param name="sqliteFilename">The SQLite filename.</param>
		public void Init(string sqliteFilename)
		{
			// CreateDirectory returns the existing folder when it already exists, so this yields
			// the local application data path; Mode=ReadWriteCreate then creates the database file
			// on first use.
			string dbPath = System.IO.Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)).FullName;

			var path = System.IO.Path.Combine(dbPath, sqliteFilename);
			_connection = new SqliteConnection("Filename=" + path + ";Mode=ReadWriteCreate;");

			_connection.Open();
		}

		/// <summary>
		/// Assigns to pu.Id the rowid SQLite generated for the most recent insert on this shared
		/// connection.
		/// </summary>
		protected async void GetLastId(SqliteCommand command, PersistUnit pu)
		{
			string query_string = "SELECT last_insert_rowid()";
			String str = (await ExecuteScalar(query_string)).ToString();
			pu.Id = Int32.Parse(str);
		}

		public virtual async Task<object> ExecuteScalar(string command_string)
		{
			var comand = await GetCommand();
			comand.CommandText = command_string;

			return await ExecuteScalar(comand);

		}

		/// <summary>
		/// Disposes the command after running it, so a command passed here cannot be reused
		/// afterwards.
		/// </summary>
		protected async Task<object> ExecuteScalar(SqliteCommand command)
		{
			object scalar = null;
			using (command)
			{
				scalar = await command.ExecuteScalarAsync();
			}
			return scalar;

		}

		protected virtual async Task<SqliteCommand> GetCommand()
		{
			// Only the Closed state triggers a reopen; an already open connection is reused as is.
			if (_connection.State == System.Data.ConnectionState.Closed)
				await _connection.OpenAsync();

			return _connection.CreateCommand();
		}

		/// <summary>
		/// Wraps a name in double quotes and doubles any embedded quote, so my"tab becomes
		/// "my""tab"; a null name becomes an empty quoted identifier.
		/// </summary>
		private static string QuoteIdentifier(string name)
		{
			return "\"" + (name ?? string.Empty).Replace("\"", "\"\"") + "\"";
		}

		/// <summary>
		/// Copies the first row into the given unit by column position: 0 Id, 1 IdReference, 2 Uid,
		/// 3 BlobData, 4 Version, 5 MachineNameLock, 6 UserNameLock, and the last column as
		/// LastMod. NULLs become 0, Guid.Empty, null or empty strings.
		/// </summary>
		private async Task<PersistUnit> FillPU(SqliteCommand command, PersistUnit pu)
		{
			using (command)
			{
				using (SqliteDataReader reader = await command.ExecuteReaderAsync(CommandBehavior.SingleResult))
				{
					if (reader.Read())
					{
						pu.Id = reader.GetInt32(0);
						if (reader[1] != DBNull.Value)
							pu.IdReference = reader.GetInt32(1);
						else
							pu.IdReference = 0;
						if (reader[2] != DBNull.Value)
							pu.Uid = reader.GetGuid(2);
						else
							pu.Uid = Guid.Empty;
						if (reader[3] != DBNull.Value)
							pu.Blob = (byte[]) reader[3];
						else
							pu.Blob = null;
						if (reader[4] != DBNull.Value)
							pu.Version = reader.GetString(4);
						else
							pu.Version = "";
						if (reader[5] != DBNull.Value)
							pu.MachineNameLock = reader.GetString(5);
						else
							pu.MachineNameLock = "";
						if (reader[6] != DBNull.Value)
							pu.UserNameLock = reader.GetString(6);
						else
							pu.UserNameLock = "";
						pu.FieldsValue.Clear();
						// Columns from index 7 up to, but not including, the last one go into
						// FieldsValue by column name, skipping NULLs. With the eight columns
						// CreatePersistUnitRepository makes, FieldCount is 8, so the loop runs
						// from 7 to below 7 and adds nothing.
						for (int i = 7; i < reader.FieldCount - 1; i++)
						{
							if (reader[i] != DBNull.Value)
							{
								pu.FieldsValue.Add(reader.GetName(i), reader.GetValue(i));
							}
						}

						// A NULL or empty LastMod becomes default(DateTime), which is
						// DateTime.MinValue.
						if (reader[reader.FieldCount - 1] != DBNull.Value && reader[reader.FieldCount - 1].ToString().Length > 0)
							pu.LastMod = reader.GetDateTime(reader.FieldCount - 1);
						else
							pu.LastMod = new DateTime();
						// The freshly read unit is marked Unmodified, so a later SaveAsync updates
						// it instead of inserting it.
						pu.Status = PersistUnitStatus.Unmodified;
					}
				}
			}
			return pu;
		}

		/// <summary>
		/// Same positional mapping as FillPU, but builds a new unit for every row and copies Name,
		/// Lockable and Reference from the template unit, since those values are not stored in the
		/// table.
		/// </summary>
		private async Task<List<PersistUnit>> FillListPU(SqliteCommand command, PersistUnit pu_data)
		{
			List<PersistUnit> pul = new List<PersistUnit>();
			using (command)
			{
				using (SqliteDataReader reader = await command.ExecuteReaderAsync(CommandBehavior.SingleResult))
				{
					while (reader.Read())
					{
						PersistUnit pu = new PersistUnit();
						pu.Name = pu_data.Name;
						pu.Id = reader.GetInt32(0);
						if (reader[1] != DBNull.Value)
							pu.IdReference = reader.GetInt32(1);
						else
							pu.IdReference = 0;
						if (reader[2] != DBNull.Value)
							pu.Uid = reader.GetGuid(2);
						else
							pu.Uid = Guid.Empty;
						if (reader[3] != DBNull.Value)
							pu.Blob = (byte[])reader[3];
						else
							pu.Blob = null;
						if (reader[4] != DBNull.Value)
							pu.Version = reader.GetString(4);
						else
							pu.Version = "";
						if (reader[5] != DBNull.Value)
							pu.MachineNameLock = reader.GetString(5);
						else
							pu.MachineNameLock = "";
						if (reader[6] != DBNull.Value)
							pu.UserNameLock = reader.GetString(6);
						else
							pu.UserNameLock = "";
						pu.FieldsValue.Clear();
						for (int i = 7; i < reader.FieldCount - 1; i++)
						{
							if (reader[i] != DBNull.Value)
							{
								pu.FieldsValue.Add(reader.GetName(i), reader.GetValue(i));
							  }
						}

						if (reader[reader.FieldCount - 1] != DBNull.Value && reader[reader.FieldCount - 1].ToString().Length > 0)
							pu.LastMod = reader.GetDateTime(reader.FieldCount - 1);
						else
							pu.LastMod = new DateTime();
						pu.Status = PersistUnitStatus.Unmodified;
						pu.Lockable = pu_data.Lockable;
						pu.Reference = pu_data.Reference;
						pul.Add(pu);
					}
				}
			}
			return pul;
		}

		protected async Task<bool> ExistPersistUnitRepository(PersistUnit pu)
		{
			// Counts sqlite_master entries of type table with the unit's name; a null Name is
			// bound as DBNull, which matches no row and gives 0.
			string cmd_string =  "SELECT count(*) FROM sqlite_master WHERE type='table' AND name=@name";
            int nb = 0;
            try
            {
                SqliteCommand comand = await GetCommand();
                comand.CommandText = cmd_string;
                comand.Parameters.AddWithValue("@name", (object)pu.Name ?? DBNull.Value);
                object o = await ExecuteScalar(comand);
                nb = int.Parse(o.ToString());
            }
            catch (Exception ex)
            {
                // Any failure is written to the console and reported as a missing table, so
                // CHECKPU goes on to try creating it.
                String err_mess = ex.Message;
                Console.WriteLine(err_mess);
                return false;
            }
            return nb > 0;
		}

		public virtual async Task Execute(string command_string)
		{
			SqliteCommand comand = await GetCommand();

			comand.CommandText = command_string;
			await Execute(comand);
		}

		protected async Task Execute(SqliteCommand command)
		{
			using (command)
			{
				await command.ExecuteNonQueryAsync();
			}
		}

		protected async Task CreatePersistUnitRepository(PersistUnit pu)
		{
			// Creates the table with the fixed eight-column layout that FillPU and FillListPU read
			// by position, with LastMod as the last column, where those readers look for it.
			string q = String.Format("CREATE TABLE {0} ( Id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, IdReference INTEGER,Uid TEXT, BlobData BLOB, Version TEXT, MachineNameLock TEXT, UserNameLock TEXT, LastMod DATETIME)", QuoteIdentifier(pu.Name));
			await Execute(q);
			if (pu.Reference != null)
			{
				PersistUnit refpu = pu.Reference;
				// When the unit has a Reference, a trigger on the parent table deletes this
				// table's rows whose IdReference equals the deleted parent's Id. For a parent
				// named Order and a child named Line, the trigger is named Order_Line.
				q = String.Format("CREATE TRIGGER {2} BEFORE DELETE ON {0} FOR EACH ROW BEGIN DELETE FROM {1} WHERE {1}.IdReference = old.Id; END", QuoteIdentifier(refpu.Name), QuoteIdentifier(pu.Name), QuoteIdentifier(refpu.Name + "_" + pu.Name));
				await Execute(q);
			}
		}




		public async Task<object> ExecuteSpecialAsync(string command_string, PersistUnit pu)
		{
			if (command_string == "CHECKPU")
			{
				if (!await ExistPersistUnitRepository(pu))
					await CreatePersistUnitRepository(pu);
			}
			// LISTUID reads the rows whose UserNameLock is NULL and drops each Blob, so only the
			// bookkeeping columns are serialized. It then returns the array wrapped in a
			// RestResult.
			if (command_string == "LISTUID")
			{
				List<PersistUnit> pul = await ReadListAsync(pu,  " UserNameLock IS NULL");
				foreach (var item in pul)
				{
					item.Blob = null;
				}
				RestResult res = new RestResult();
				res.ReadResult = new RestfulResult();
				res.Result = Serializzatore<PersistUnit[]>.Serializza(pul.ToArray(), true);
				return res;
			}

			// CHECKPU and any unrecognized command end here with a plain new object.
			return await Task.FromResult(new object());
		}


		public async Task<PersistUnit> ReadAsync(PersistUnit pu)
		{
			return await Read(pu);
		}

		public async Task<PersistUnit> ReadAsync(Guid uid, string name)
		{
			// Only Name and Uid are set on the new unit, which is all Read needs to build its
			// query.
			PersistUnit pu = new PersistUnit() { Name = name, Uid = uid };
			return await Read(pu);
		}

		/// <summary>
		/// Reads the list asynchronous.
		/// </summary>
		/// <param name="pu">The pu.</param>
		/// <returns>Task&lt;System.Collections.Generic.List&lt;MelleZo.Persist.PersistUnit&gt;&gt;.</returns>
		public async Task<List<PersistUnit>> ReadListAsync(PersistUnit pu)
		{
			return await ReadList(pu);
		}

		/// <summary>
		/// Reads the list asynchronous.
		/// </summary>
		/// <param name="pu">The pu.</param>
		/// <param name="whereclausole">The whereclausole.</param>
		/// <returns>Task&lt;System.Collections.Generic.List&lt;MelleZo.Persist.PersistUnit&gt;&gt;.</returns>
		public async Task<List<PersistUnit>> ReadListAsync(PersistUnit pu, String whereclausole)
		{
			string query_string = string.Format("select * from {0}", QuoteIdentifier(pu.Name));
			// The clause is appended verbatim after "where"; a null or empty clause returns every
			// row of the table.
			if (whereclausole != null && whereclausole.Length > 0)
				query_string += " where " + whereclausole;

			SqliteCommand comand = await GetCommand();
			comand.CommandText = query_string;
			List<PersistUnit> lpu = await FillListPU(comand, pu);
			return lpu;
		}

		/// <summary>
		/// Deletes the asynchronous.
		/// </summary>
		/// <param name="pu">The pu.</param>
		/// <returns>Task&lt;System.String&gt;.</returns>
		public async Task<string> DeleteAsync(PersistUnit pu)
		{
			// Units in Unspecified state are rejected; every other state goes on to a delete by
			// Uid.
			if (pu.Status == PersistUnitStatus.Unspecified)
				throw new ArgumentException("La PU passata si trova in uno stato non ammissibile per un'operazione di eliminazione");

			SqliteCommand command = await GetCommand();
			command.CommandText = string.Format("delete from {0} where Uid = @Uid", QuoteIdentifier(pu.Name));
			command.Parameters.Add(new SqliteParameter("@Uid", pu.Uid) { DbType = DbType.Guid });
			using (command)
			{
				await command.ExecuteNonQueryAsync();
				pu.Status = PersistUnitStatus.Deleted;
			}

			// The string "True" is returned whether or not any row matched the Uid.
			return "True";
		}

		/// <summary>
		/// Saves the asynchronous.
		/// </summary>
		/// <param name="pu">The pu.</param>
		/// <returns>Task&lt;MelleZo.Persist.PersistUnit&gt;.</returns>
		/// <exception cref="ArgumentException">La PU passata si trova in uno stato non ammissibile per un'operazione di salvataggio</exception>
		public async Task<PersistUnit> SaveAsync(PersistUnit pu)
		{
			string query_string = null;
			bool new_element = false;
			// Unspecified and Deleted units cannot be saved. A New unit inserts a row, and any
			// other status updates the row with the same Uid.
			if (pu.Status == PersistUnitStatus.Unspecified || pu.Status == PersistUnitStatus.Deleted)
				throw new ArgumentException("La PU passata si trova in uno stato non ammissibile per un'operazione di salvataggio");

			SqliteCommand command = await GetCommand();
			SqliteParameter p = command.CreateParameter();
			p.DbType = DbType.Int32;
			p.ParameterName = "@Id";
			p.SourceColumn = "Id";

			if (pu.Status == PersistUnitStatus.New)
			{
				query_string = String.Format("insert  into {0} (IdReference, Uid, BlobData, Version, LastMod, MachineNameLock, UserNameLock) values (@IdReference, @Uid, @Blob, @Version, @LastMod, @MachineNameLock, @UserNameLock )", QuoteIdentifier(pu.Name));
				new_element = true;
				p.Direction = ParameterDirection.Input;
				p.Value = pu.Id;
			}
			else
			{
				query_string = String.Format("UPDATE {0} SET IdReference = @IdReference, Uid = @Uid, BlobData = @Blob, Version = @Version, LastMod = @LastMod, MachineNameLock = @MachineNameLock, UserNameLock = @UserNameLock  where Uid = @Uid", QuoteIdentifier(pu.Name));
				p.Value = pu.Id;
				p.Direction = ParameterDirection.Input;
			}
			command.CommandText = query_string;
			command.Parameters.Add(p);

			p = command.CreateParameter();
			p.DbType = DbType.Int32;
			p.ParameterName = "@IdReference";
			p.SourceColumn = "IdReference";
			p.Value = pu.IdReference;
			p.Direction = ParameterDirection.Input;
			command.Parameters.Add(p);

			p = command.CreateParameter();
			p.DbType = DbType.Guid;
			p.ParameterName = "@Uid";
			p.SourceColumn = "Uid";
			// A unit without a Uid gets a new Guid here, and the assignment stays on the unit, so
			// the caller sees the Uid under which the row was stored.
			if (pu.Uid.Equals(Guid.Empty))
				pu.Uid = Guid.NewGuid();
			p.Value = pu.Uid;
			p.Direction = ParameterDirection.Input;
			command.Parameters.Add(p);

			p = command.CreateParameter();
			p.DbType = DbType.Binary;
			p.ParameterName = "@Blob";
			p.SourceColumn = "BlobData";
			p.Value = pu.Blob;
			p.Direction = ParameterDirection.Input;
			command.Parameters.Add(p);

			p = command.CreateParameter();
			p.DbType = DbType.String;
			p.ParameterName = "@Version";
			p.SourceColumn = "Version";
			p.Value = pu.Version;
			p.Direction = ParameterDirection.Input;
			command.Parameters.Add(p);

			p = command.CreateParameter();
			p.DbType = DbType.DateTime;
			p.ParameterName = "@LastMod";
			p.SourceColumn = "LastMod";
			p.Value = pu.LastMod;
			p.Direction = ParameterDirection.Input;
			command.Parameters.Add(p);

			p = command.CreateParameter();
			p.DbType = DbType.String;
			p.ParameterName = "@MachineNameLock";
			p.SourceColumn = "MachineNameLock";
			p.Value = pu.MachineNameLock;
			p.Direction = ParameterDirection.Input;
			command.Parameters.Add(p);

			p = command.CreateParameter();
			p.DbType = DbType.String;
			p.ParameterName = "@UserNameLock";
			p.SourceColumn = "UserNameLock";
			p.Value = pu.UserNameLock;
			p.Direction = ParameterDirection.Input;
			command.Parameters.Add(p);
			using (command) 
			{
				await command.ExecuteNonQueryAsync();
				// For inserts, GetLastId fetches the generated rowid into pu.Id. In both cases the
				// unit is then marked Unmodified.
				if (new_element)
					GetLastId(command, pu);
				pu.Status = PersistUnitStatus.Unmodified;
			}
			return pu;
		}
	}
}
