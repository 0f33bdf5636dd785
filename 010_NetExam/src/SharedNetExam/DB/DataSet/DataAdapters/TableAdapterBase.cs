/*
 * Reads and writes one typed DataTable in a SQL Server Compact database file without hand-written
 * SQL. A static constructor reflects the row type's own writable properties into a column list.
 * That list drives the SELECT, INSERT, UPDATE and DELETE text, their parameters and the column
 * mappings. The connection, data adapter and select commands are created lazily on first use. The
 * Connection and Transaction setters push their values onto every command.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using	System.Data.Common;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Data.SqlServerCe;
using System.IO;
using Dorleria.NetExam.Common;
using Dorleria.NetExam.Service;

namespace	Dorleria.NetExam.DB.DataSet.DataAdapters
{
	public abstract class TableAdapterBase<TDataTable, TDataRow>
		where TDataTable : TypedTableBase<TDataRow>
		where TDataRow	: DataRow
	{
		private readonly string _tableName;
		private SqlCeDataAdapter _adapter;
		private SqlCeCommand[] _commandCollection;
		[DebuggerNonUserCode()]
		private void InitConnection()
		{
			// The connection always points at database.sdf in OfficialDbService.FullDatabaseDir;
			// it is only built here, not opened.
			_connection = new SqlCeConnection();
			_connection.ConnectionString = DefaultConfiguration
				.GetConnectionString(
					Path.Combine(OfficialDbService.FullDatabaseDir, "database.sdf"));
		}
		private SqlCeConnection _connection;
		private SqlCeTransaction _transaction;
		
		static TableAdapterBase() {
			// Runs once for each closed generic type. Only writable properties declared on
			// TDataRow itself, and not typed as a DataRow, become columns, so parent-row
			// navigation properties are left out. Names compare case-insensitively, so names
			// differing only in case share one entry and the later one wins.
			Dictionary<string, Type> lSchema = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
			foreach (PropertyInfo lInfo in typeof(TDataRow).GetProperties()) {
				if(lInfo.CanWrite && !typeof(DataRow).IsAssignableFrom(lInfo.PropertyType) && lInfo.DeclaringType == typeof(TDataRow)) {
					string name = lInfo.Name;
					lSchema[name] = lInfo.PropertyType;
				}
			}
			_columns = lSchema;			
		}
		private static readonly Dictionary<string, Type> _columns;
		
		protected static Dictionary<string, Type> Columns
		{
			get
			{
				return _columns;
			}
		}
		
		public string TableName
		{
			get
			{
				return _tableName;
			}
		}

		/// <summary>
		/// ClearBeforeFill starts true, so Fill replaces the table's rows instead of appending to
		/// them.
		/// </summary>
		[DebuggerNonUserCode()]
		protected TableAdapterBase(string tableName)
		{
			_tableName = tableName;
			ClearBeforeFill = true;
		}
		
		
		[DebuggerNonUserCode()]
		protected internal SqlCeDataAdapter Adapter {
			get {
				if ((_adapter == null)) {
					_adapter = this.InitAdapter();
				}
				return _adapter;
			}
		}

		[DebuggerNonUserCode()]
		internal SqlCeConnection Connection
		{
			get
			{
				if ((_connection == null))
				{
					this.InitConnection();
				}
				return _connection;
			}
			// The field is assigned before Adapter is read, so an adapter built lazily by that
			// read picks up the new connection instead of creating the default one.
			set
			{
				_connection = value;
				if ((Adapter.InsertCommand != null))
				{
					Adapter.InsertCommand.Connection = value;
				}
				if ((Adapter.DeleteCommand != null))
				{
					Adapter.DeleteCommand.Connection = value;
				}
				if ((Adapter.UpdateCommand != null))
				{
					Adapter.UpdateCommand.Connection = value;
				}
				for (int i = 0; (i < CommandCollection.Length); i = (i + 1))
				{
					if ((CommandCollection[i] != null))
					{
						CommandCollection[i].Connection = value;
					}
				}
			}
		}
		
		/// <summary>
		/// Deletes every row of the table. ExecuteNonQuery needs the connection to be open already,
		/// unlike Fill and Update, which open and close a closed connection themselves.
		/// </summary>
		public void Clear() {
			using (SqlCeCommand command = Connection.CreateCommand()) {
				command.CommandText = "DELETE FROM " + TableName;
				if (Transaction != null) {
					command.Transaction = this.Transaction;
				}
				command.ExecuteNonQuery();
			}
		}
		
		[DebuggerNonUserCode()]
		internal SqlCeTransaction Transaction
		{
			get
			{
				return _transaction;
			}
			// Every command is enlisted in the transaction, or taken out of it when the value is
			// null. Reading Adapter here builds the adapter if needed, so the null checks on it
			// always pass.
			set
			{
				_transaction = value;
				for (int i = 0; (i < this.CommandCollection.Length); i = (i + 1))
				{
					this.CommandCollection[i].Transaction = this._transaction;
				}
				if (((Adapter != null) 
							&& (Adapter.DeleteCommand != null)))
				{
					Adapter.DeleteCommand.Transaction = this._transaction;
				}
				if (((Adapter != null) 
							&& (Adapter.InsertCommand != null)))
				{
					Adapter.InsertCommand.Transaction = this._transaction;
				}
				if (((Adapter != null) 
							&& (Adapter.UpdateCommand != null)))
				{
					Adapter.UpdateCommand.Transaction = this._transaction;
				}
			}
		}
		[DebuggerNonUserCode()]
		protected SqlCeCommand[] CommandCollection {
			get {
				if ((_commandCollection == null)) {
					_commandCollection = InitCommandCollection();
				}
				return _commandCollection;
			}
		}

		[DebuggerNonUserCode()]
		public bool ClearBeforeFill {
			get;
			set;
		}

		protected virtual void InitUpdateCommand(SqlCeDataAdapter adapter) {
			adapter.UpdateCommand = new SqlCeCommand();
			adapter.UpdateCommand.Connection = this.Connection;
			adapter.UpdateCommand.CommandType = CommandType.Text;
			// Numbers the SET assignments from @p0 in column order and puts the key parameter
			// last. With columns id and name this gives UPDATE [T] SET [id] = @p0, [name] = @p1
			// WHERE ([id] = @p2), each parameter reading the row's current value.
			StringBuilder lBuilder = new StringBuilder("UPDATE [")
				.Append(_tableName)
				.Append("] SET ");
			int pos = 0;
			foreach (KeyValuePair<string, Type> lColumn in _columns) {
				if (pos > 0) lBuilder.Append(", ");
				lBuilder.Append("[").Append(lColumn.Key).Append("] = @p").Append(pos);
				adapter.UpdateCommand.Parameters.Add(new SqlCeParameter("@p" + pos.ToString(), GetDbTypeByClrType(lColumn.Value), 0, ParameterDirection.Input , true, 0, 0, lColumn.Key, DataRowVersion.Current, null));
				pos++;
			}
			lBuilder.Append(" WHERE ([id] = @p").Append(pos).Append(")");
			// Throws KeyNotFoundException unless the row type has a property named id, in any
			// letter case.
			Type lIdType = _columns["id"];
			adapter.UpdateCommand.Parameters.Add(new SqlCeParameter("@p" + pos.ToString(), GetDbTypeByClrType(lIdType), 0, ParameterDirection.Input , true, 0, 0, "id", DataRowVersion.Current, null));			
			adapter.UpdateCommand.CommandText = lBuilder.ToString();	
		}

		protected virtual void InitInsertCommand(SqlCeDataAdapter adapter) {
			adapter.InsertCommand = new SqlCeCommand();
			adapter.InsertCommand.Connection = this.Connection;
			adapter.InsertCommand.CommandType = CommandType.Text;
			StringBuilder lBuilder = new StringBuilder("INSERT INTO [")
				.Append(_tableName)
				.Append("] (");
			StringBuilder lValues = new StringBuilder(" VALUES (");
			int pos = 0;
			foreach (KeyValuePair<string, Type> lColumn in _columns) {
				if (pos > 0) {
					lValues.Append(", ");
					lBuilder.Append(", ");
				}
				lBuilder.Append("[" + lColumn.Key + "]");
				lValues.Append("@p" + pos);

				adapter.InsertCommand.Parameters.Add(new SqlCeParameter("@p" + pos.ToString(),
					                                         GetDbTypeByClrType(lColumn.Value),
					                                         0,
					                                         ParameterDirection.Input,
					                                         !lColumn.Value.IsValueType || Nullable.GetUnderlyingType(lColumn.Value) != null,
					                                         0,
					                                         0,
					                                         lColumn.Key,
					                                         DataRowVersion.Current,
					                                         null));
				pos++;
			}
			lValues.Append(")");
			// For columns id and name this yields INSERT INTO [T] ([id], [name]) followed by
			// VALUES (@p0, @p1).
			lBuilder.Append(") " + lValues.ToString());
			adapter.InsertCommand.CommandText = lBuilder.ToString();
		}

		private void InitDeleteCommand(SqlCeDataAdapter adapter) {
			adapter.DeleteCommand = new SqlCeCommand();
			adapter.DeleteCommand.Connection = this.Connection;
			// Deletes by the row's original id, so a row whose id was edited before deletion is
			// still matched. The parameter is typed UniqueIdentifier, so id is expected to be a
			// Guid.
			adapter.DeleteCommand.CommandText = "DELETE FROM [" + _tableName + "] WHERE ([id] = @p1)";
			adapter.DeleteCommand.CommandType = CommandType.Text;
			adapter.DeleteCommand.Parameters.Add(new SqlCeParameter("@p1", SqlDbType.UniqueIdentifier, 0, ParameterDirection.Input, true, 0, 0, "id", DataRowVersion.Original, null));
		}

		/// <summary>
		/// Picks the SQL type of a parameter from a property type. Unsigned integers share the
		/// signed type of the same width, decimal becomes Money, and float and double both become
		/// Real. Any other type, such as byte[], falls back to Binary.
		/// </summary>
		protected SqlDbType GetDbTypeByClrType(Type type) {
			if (type == typeof (string)) {
				return SqlDbType.NVarChar;
			}
			if (type == typeof (Guid)) {
				return SqlDbType.UniqueIdentifier;
			}
			if (type == typeof (bool) || type == typeof (bool?)) {
				return SqlDbType.Bit;
			}
			if (type == typeof (DateTime) || type == typeof (DateTime?)) {
				return SqlDbType.DateTime;
			}
			if (type == typeof (byte) || type == typeof (sbyte) || type == typeof (byte?) || type == typeof (sbyte?)) {
				return SqlDbType.TinyInt;
			}
			if (type == typeof (short) || type == typeof (ushort) || type == typeof (short?) || type == typeof (ushort?)) {
				return SqlDbType.SmallInt;
			}
			if (type == typeof (int) || type == typeof (uint) || type == typeof (int?) || type == typeof (uint?)) {
				return SqlDbType.Int;
			}
			if (type == typeof (long) || type == typeof (ulong) || type == typeof (long?) || type == typeof (ulong?)) {
				return SqlDbType.BigInt;
			}
			if (type == typeof (decimal) || type == typeof (decimal?)) {
				return SqlDbType.Money;
			}
			if (type == typeof (float) || type == typeof (float?) || type == typeof (double) || type == typeof (double?)) {
				return SqlDbType.Real;
			}
			return SqlDbType.Binary;
		}

		protected virtual SqlCeDataAdapter InitAdapter() {
			SqlCeDataAdapter lAdapter = new SqlCeDataAdapter();
			Dictionary<string, Type> schema = _columns;
			DataTableMapping tableMapping = new DataTableMapping();
			// Fill loads results into a source table named Table by default. This mapping sends
			// them to the typed table, with every column mapped to itself.
			tableMapping.SourceTable = "Table";
			tableMapping.DataSetTable = _tableName;
			foreach (string lColumn in schema.Keys) {
				tableMapping.ColumnMappings.Add(lColumn, lColumn);
			}
			lAdapter.TableMappings.Add(tableMapping);
			InitDeleteCommand(lAdapter);
			InitInsertCommand(lAdapter);
			InitUpdateCommand(lAdapter);
			return lAdapter;
		}

		protected virtual SqlCeCommand[] InitCommandCollection() {
			SqlCeCommand[] lCommands = new SqlCeCommand[] { new SqlCeCommand() };
			int pos = 0;
			lCommands[pos].Connection = this.Connection;
			lCommands[pos].CommandType = CommandType.Text;
			
			// Lists every column explicitly, for example SELECT [id], [name] FROM [T], so the
			// result matches the typed row's columns.
			StringBuilder lBuilder = new StringBuilder("SELECT ");
			bool first = true;
			foreach (string lColumn in _columns.Keys) {
				if (!first) 
				lBuilder.Append(", ");
				lBuilder.Append("[").Append(lColumn).Append("]");
				first = false;
			}
			lBuilder.Append(" FROM [")
				.Append(_tableName)
				.Append("]");
			lCommands[pos].CommandText = lBuilder.ToString();
			return lCommands;
		}

		[DebuggerNonUserCode()]
		[DataObjectMethodAttribute(DataObjectMethodType.Fill, true)]
		public virtual int Fill(TDataTable dataTable)
		{
			// The select is reassigned on every call, so a subclass that overrides
			// InitCommandCollection changes what Fill loads. Fill returns the number of rows the
			// adapter added or refreshed.
			Adapter.SelectCommand = CommandCollection[0];
			if ((ClearBeforeFill == true))
			{
				dataTable.Clear();
			}
			int returnValue = Adapter.Fill(dataTable);
			return returnValue;
		}

		[DebuggerNonUserCode()]
		public virtual int Update(TDataTable dataTable)
		{
			return Adapter.Update(dataTable);
		}

		[DebuggerNonUserCode()]
		public virtual int Update(DataRow[] dataRows)
		{
			return Adapter.Update(dataRows);
		}
	}
}
