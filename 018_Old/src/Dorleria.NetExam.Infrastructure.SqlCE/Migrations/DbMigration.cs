/*
 * Keeps the SQL CE database behind an Entity Framework context in step with the code, both by
 * numbered migrations and by comparing schemas. The DBVERSION table is a log of rows, and the row
 * with the newest UpdateTime holds the current schema version and content version. Upgrade runs
 * the ordered migration delegates, each in its own transaction, stops at the first one that
 * throws, and appends the version it reached. InvalidateSchema reads the model's mapping metadata
 * and INFORMATION_SCHEMA, then creates tables and adds columns the database lacks, all inside one
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Core.Metadata.Edm;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

using Dorleria.NetExam.Infrastructure.SqlCE.Sql;
using Dorleria.NetExam.Infrastructure.Entities;
using Dorleria.NetExam.Infrastructure.SqlCE.Images;
using Dorleria.Toolkit;
using Dorleria.Toolkit.Extensions;
using Dorleria.Toolkit.Logging;
using Dorleria.Toolkit.Notifications;

using SharedNetExam;

namespace Dorleria.NetExam.Infrastructure.SqlCE.Migrations
{
	internal partial class DbMigration<T> : IDisposable where T : DbContext
	{
		/// <summary>
		/// Runs a non-query through the user context's SqlContext, with ExecuteNonQueryInternal as
		/// the callback that executes the command and returns the affected row count.
		/// </summary>
		[DebuggerStepThrough]
		private int SqlNonQuery(string query, bool throwOnSqlError, DbTransaction transaction, params object[] args) =>
			_sqlContextUserBase.Value.InvokeSql(query, args, ExecuteNonQueryInternal, -1, throwOnSqlError, transaction);

		[DebuggerStepThrough]
		private int ExecuteNonQueryInternal(IDbCommand command, object state) => command.ExecuteNonQuery();

		/// <summary>
		/// Nothing is queried here: the versions and both SqlContexts are lazy and are built on
		/// first use.
		/// </summary>
		public DbMigration(T contextUser, T contextOfficialTickets, IDelayedNotificationService notificationService)
		{
			_notificationService = notificationService;

			_contextUser = contextUser;
			_contextOfficialTickets = contextOfficialTickets;

			// The delegate at index i brings the database to version i + 1, so _1 reaches version
			// 1 and _8 reaches version 8.
			_migrations = CollectMigrations();
			_dbVersion = new Lazy<int>(GetCurrentDbVersion);
			_dbContentVersion = new LazyEx<string>(GetCurrentDbContentVersion);

			_sqlContextUserBase = new Lazy<SqlContext>(()=>new SqlContext(_contextUser.Database.Connection, false, true));
            _sqlContextOfficialTicketsBase = new Lazy<SqlContext>(()=>new SqlContext(contextOfficialTickets.Database.Connection, false, true));
		}

		private Action<DbTransaction>[] CollectMigrations()
		{
			return new[]
				{
					_1,
					_2,
					_3,
					_4,
					_5,
					_6,
					_7,
					_8,
				};
		}

		/// <summary>
		/// With eight delegates this is 8, the highest version MigrateToLatestVersion can record.
		/// </summary>
		public int LastAvailableVersion => _migrations.Length;

		public int CurrentDbVersion => _dbVersion.Value;
		public string CurrentContentVersion => _dbContentVersion.Value;

		internal void InvalidateContentVersion()
		{
			_dbContentVersion.InvalidateValue();
		}

		/// <summary>
		/// A version of -1 means no DBVERSION row could be read. The empty Initial step then only
		/// marks the database as version 0. If that step fails, nothing is recorded and no
		/// migration runs.
		/// </summary>
		public void Upgrade()
		{
			var currentDbVer = CurrentDbVersion;

			if (currentDbVer == -1)
			{
				if (ApplyMigration(Initial))
				{
					currentDbVer = 0;
					SetDbVersion(currentDbVer);
				} else
				{
					return;
				}

			}

			MigrateToLatestVersion(currentDbVer);

		}

		/// <summary>
		/// Example: at version 3, Skip(3) runs _4 to _8; if _6 throws, _7 and _8 are skipped and 5
		/// is recorded. A row is appended even when no migration ran.
		/// </summary>
		private void MigrateToLatestVersion(int version)
		{
			if (version >= LastAvailableVersion)
				version = LastAvailableVersion;

			var currentVersion = version;
			foreach (var migration in _migrations.Skip(version))
			{
				if (ApplyMigration(migration))
					currentVersion++;
				else
					break;
			}
			SetDbVersion(currentVersion);
		}

		/// <summary>
		/// Every exception is rolled back and swallowed, so a caller sees only false and migration
		/// stops there.
		/// </summary>
		private bool ApplyMigration(Action<DbTransaction> migration)
		{
			using (var t = _contextUser.Database.Connection.BeginTransaction())
			{
				try
				{
					migration(t);
					t.Commit();
				}
				catch
				{
					t.Rollback();
					return false;
				}
			}
			return true;
		}


		/// <summary>
		/// Carries the latest schema version into a new row next to the new content version. The
		/// cached content version is then dropped so the next read queries again.
		/// </summary>
		public void SetContentVersion(string version)
		{
			var dbVersion = _sqlContextUserBase.Value.Sql<int>("SELECT DbVersion FROM DBVERSION ORDER BY UpdateTime DESC");
			SqlNonQuery("INSERT INTO DBVERSION (DbVersion, ContentVersion, UpdateTime) VALUES ({0},{1},{2})", true, dbVersion, version, DateTime.Now);
			InvalidateContentVersion();
		}

		private void SetDbVersion(int version)
		{
			// The placeholders put the arguments in column order: {0} is the version, {2} the
			// content version and {1} the time.
			SqlNonQuery("INSERT INTO DBVERSION (DbVersion, ContentVersion, UpdateTime) VALUES ({0}, {2}, {1})", version, DateTime.Now, CurrentContentVersion.ToString());
			// Replaces the cached value with the one just written, so CurrentDbVersion needs no
			// new query.
			_dbVersion = new Lazy<int>(() => version);
		}

		[DebuggerNonUserCode]
		private int GetCurrentDbVersion()
		{
			// Rows are sorted newest first; -1 is the value when none is found.
			return Sql<int>("SELECT DbVersion FROM DBVERSION ORDER BY UpdateTime DESC", -1);
		}

		[DebuggerNonUserCode]
		private string GetCurrentDbContentVersion()
		{
			var ver = Sql<string>("SELECT ContentVersion FROM DBVERSION ORDER BY UpdateTime DESC", "");
			// A missing or blank content version reads as "00000001".
			if (string.IsNullOrWhiteSpace(ver))
				ver = "00000001";
			return ver;
		}

		#region IDisposable

		/// <summary>
		/// Dispose(false) does nothing here, so the contexts are disposed only through the public
		/// Dispose.
		/// </summary>
		~DbMigration()
		{
			Dispose(false);
		}

		private bool _isDisposed = false;

		protected virtual void Dispose(bool isDisposing)
		{
		}

		/// <summary>
		/// The lock and the flag make any later call a no-op, so each context is disposed once.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void Dispose()
		{
			if (!_isDisposed)
			{
				_isDisposed = true;

				Dispose(true);
				_contextUser.Dispose();
				_contextOfficialTickets.Dispose();
			}
		}

		#endregion

		private void Initial(DbTransaction transaction)
		{
		}

		/// <summary>
		/// "Dropped" tables are those in the model but missing from the database; they are created
		/// whole. Tables in both only gain missing columns. Extra database columns and column type
		/// changes are left alone. Any error rolls back all changes and is rethrown.
		/// </summary>
		internal void InvalidateSchema()
		{
			var codeSchema = GetCodeDbSchema();
			var dbSchema = GetDbSchema();

			_sqlContextUserBase.Value.StartTransaction();
			try
			{
				var droppedTables = codeSchema.Keys.Except(dbSchema.Keys, StringComparer.CurrentCultureIgnoreCase).ToList();
				foreach (var table in droppedTables)
					GenerateTable(table, codeSchema[table], _sqlContextUserBase.Value);

				var alteredTables = codeSchema.Keys.Intersect(dbSchema.Keys, StringComparer.CurrentCultureIgnoreCase).Except(droppedTables).ToList();
				foreach (var table in alteredTables)
					EnsureSchemaIsCapatablbe(table, codeSchema[table], dbSchema[table], _sqlContextUserBase.Value);
				_sqlContextUserBase.Value.Commit();
			}
			catch (Exception)
			{
				_sqlContextUserBase.Value.Rollback();
				throw;
			}
		}

		/// <summary>
		/// Example: a non-nullable Score column missing from table Results is first added as
		/// nullable, so existing rows are valid. NULLs are then set to the item's default value,
		/// and the column is altered to NOT NULL. IsNullable is switched on the shared item so its
		/// text form gives the right definition at each step.
		/// </summary>
		private void EnsureSchemaIsCapatablbe(string table, List<DbSchemaItem> codeSchema, IEnumerable<DbSchemaItem> dbSchema, SqlContext ctx)
		{
			var droppedCols = codeSchema.Select(x => x.DbColumn).Except(dbSchema.Select(t => t.DbColumn), StringComparer.CurrentCultureIgnoreCase).ToList();


			foreach (var col in droppedCols)
			{
				var schemaItem = codeSchema.Find(x => x.DbColumn.Equals(col, StringComparison.CurrentCultureIgnoreCase));
				var makeNotNull = !schemaItem.IsNullable;
				schemaItem.IsNullable = true;
				var sb = new StringBuilder("ALTER TABLE ").Append(table).Append(" ADD ").Append(schemaItem);
				ctx.SqlNonQuery(sb.ToString());

				if (makeNotNull)
				{
					sb.Clear();
					sb.Append("UPDATE ").Append(table).Append(" SET ").Append(schemaItem.DbColumn).Append(" = {0} WHERE ").Append(schemaItem.DbColumn).Append(" IS NULL");
					ctx.SqlNonQuery(sb.ToString(), true, schemaItem.GetDefaultValue());

					schemaItem.IsNullable = false;
					sb.Clear();
					sb.Append("ALTER TABLE ").Append(table).Append(" ALTER COLUMN ").Append(schemaItem);
					ctx.SqlNonQuery(sb.ToString());
				}

			}
		}


		/// <summary>
		/// Builds "CREATE TABLE name (col, col, ...)" from each item's text form, with commas only
		/// between columns.
		/// </summary>
		private void GenerateTable(string table, IEnumerable<DbSchemaItem> list, SqlContext ctx)
		{
			var sb = new StringBuilder("CREATE TABLE ").AppendLine(table).Append("(");

			bool first = true;
			foreach (var col in list)
			{
				if (!first)
					sb.Append(", ");
                first = false;
				sb.Append(col);
			}
			sb.AppendLine(")");

			ctx.SqlNonQuery(sb.ToString());
		}

		/// <summary>
		/// The factory seeds empty strings for each row. Grouping is by table name, and lookups
		/// ignore case, matching the code-side schema.
		/// </summary>
		private Dictionary<string, List<DbSchemaItem>> GetDbSchema()
		{
			return _sqlContextUserBase.Value.GetRows(() => new DbSchemaItem { Tab = "", Type = "", DbColumn = "" }, 
				"SELECT table_name tab, column_name dbcolumn, data_type type FROM INFORMATION_SCHEMA.COLUMNS ORDER BY tab, dbcolumn"
				).GroupBy(x => x.Tab).ToDictionary(x => x.Key, x => x.ToList(), StringComparer.CurrentCultureIgnoreCase);
		}

		/// <summary>
		/// Only entity sets in the conceptual model are read. A duplicate or null table name makes
		/// ToDictionary throw.
		/// </summary>
		private Dictionary<string, List<DbSchemaItem>> GetCodeDbSchema()
		{
			var ctxCtx = ((IObjectContextAdapter) _contextUser).ObjectContext;
			var metadata = ctxCtx.MetadataWorkspace;

			var itemsCollection = metadata.GetEntityContainer(ctxCtx.DefaultContainerName, DataSpace.CSpace).BaseEntitySets;


			var result = itemsCollection.Select(x => x.MetadataProperties["ElementType"].Value).OfType<EntityType>().ToDictionary(GetEntitySetName, CollectColumns);
			return result;
		}

		/// <summary>
		/// Reads the entity's Configuration annotation by reflection, preferring TableName and
		/// falling back to EntitySetName; the result is null when neither is set.
		/// </summary>
		private static string GetEntitySetName(EntityType entityType)
		{
			var placeHolder = entityType.MetadataProperties["Configuration"].Return(x => x.Value, null);
			var ret = placeHolder.Return(x =>
				{
					var o = x.AsDynamicMemberContainer();
					return o.GetPropertyValue<string>("TableName", false) ?? o.GetPropertyValue<string>("EntitySetName", false);
				}, null);
			return ret;
		}

		/// <summary>
		/// Properties without a Configuration annotation are skipped, so only explicitly configured
		/// columns take part in the comparison.
		/// </summary>
		private static List<DbSchemaItem> CollectColumns(EntityType entityType)
		{
			var tabName = GetEntitySetName(entityType);

			return entityType.Properties
				.Select(prop => new {prop, config = prop.MetadataProperties["Configuration"].Return(p => p.Value, null)})
				.Where(a => a.config!=null)
				.Select(a => GenerateDbSchemaItem(tabName, a.prop, a.config)).ToList();
		}

		/// <summary>
		/// MaxLength stays null when not configured, and IsMaxLength falls back to false.
		/// </summary>
		private static DbSchemaItem GenerateDbSchemaItem(string tableName, EdmProperty property, object config)
		{
			var cfg = config.AsDynamicMemberContainer();
			var result = new DbSchemaItem
				{
					Tab = tableName,
					Type = GetType(property.TypeName),
					DbColumn = cfg.GetPropertyValue<string>("ColumnName", false),
					IsNullable = property.Nullable,
					IsPrimaryKey = property.AsDynamicMemberContainer().GetPropertyValueOrDefault<bool>("IsPrimaryKeyColumn", false),
					IsIdentity = IsIdentity(property),
				};

			result.MaxLength = cfg.GetPropertyValueOrDefault<int?>("MaxLength", null);
            result.IsMaxLength =cfg.GetPropertyValueOrDefault<bool?>("IsMaxLength", null)??false;
			return result;
		}

		/// <summary>
		/// Only a StoreGeneratedPattern annotation that parses to Identity counts. A missing
		/// annotation, Computed, or unparseable text gives false.
		/// </summary>
		private static bool IsIdentity(EdmProperty property)
		{
			var storeGenerated = property.MetadataProperties.FirstOrDefault(x => x.Name == "http://schemas.microsoft.com/ado/2009/02/edm/annotation:StoreGeneratedPattern")
				.Return(x => x.Value, null);
			if (storeGenerated == null)
				return false;

			DatabaseGeneratedOption dbGenerationType;
			if (!Enum.TryParse(Convert.ToString(storeGenerated), out dbGenerationType))
				return false;

			return dbGenerationType == DatabaseGeneratedOption.Identity;

		}

		/// <summary>
		/// Names outside these five pass through unchanged, so "Int64" stays "Int64".
		/// </summary>
		private static string GetType(string edmType)
		{
			switch (edmType)
			{
				case "Guid":
					return "UNIQUEIDENTIFIER";
				case "Int32":
					return "INTEGER";
				case "String":
					return "NVARCHAR";
				case "Boolean":
					return "BIT";
				case "DateTime":
					return "DATETIME";
				default:
					return edmType;
			}
		}
		/// <summary>
		/// As the fifth delegate this reaches version 5. It inserts the enumerated images into
		/// ImageMappings under the migration's transaction, so a failure rolls back with the rest.
		/// </summary>
		private void _5(DbTransaction transaction)
		{
            _sqlContextUserBase.Value.BulkInsert("ImageMappings", EnumerateImages(), transaction);
			NLoggerWrapper.Info("Migration5 successed");
		}

	}
}
