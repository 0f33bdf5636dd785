/*
 * Wraps an ADO.NET connection (a SqlCeConnection when built from a connection string) and runs
 * parameterized SQL as scalars, non-queries, readers, raw records, object arrays or mapped
 * entities. Both execution paths, InvokeSql and GetDataReader, go through InitializeQuery, which
 * runs ProcessParameters when arguments are given to turn composite-format placeholders into
 * @-parameters, and attaches either the explicit transaction or the context's own. Readers handed
 * out are tracked weakly so that Commit, Rollback and Dispose can close those still alive before
 * ending the transaction. Entity mapping keeps, per type, a case-insensitive map from column name
 * to setter shared by all instances, and per query an ordinal-indexed setter list built from the
 * first row.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlServerCe;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

using Dorleria.Toolkit.Collections;
using Dorleria.Toolkit.Extensions;

#endregion

namespace Dorleria.RalviDor.DB.Migrations {
    /// <summary>
    /// The attribute makes the debugger step over this class's code instead of into it.
    /// </summary>
    [DebuggerStepThrough]
    public class SqlCeContext : IDisposable, IDbTransaction {

        #region Fields
        /// <summary>
        /// Per entity type, maps column name to a setter; filled lazily by GetRows and, being
        /// static, kept for the life of the process.
        /// </summary>
        private static readonly Dictionary<Type, Dictionary<string, Action<object, object>>> _entityProcessors =
            new Dictionary<Type, Dictionary<string, Action<object, object>>>();

        private readonly IDbConnection _connection;
        /// <summary>
        /// The string constructor defaults this to false, so the SqlCeConnection it creates is
        /// disposed with the context; the IDbConnection constructor defaults it to true, leaving
        /// the connection to its owner.
        /// </summary>
        private readonly bool _reusableConnection;

        /// <summary>
        /// No-op setter for columns with no matching property, keeping the setter list aligned with
        /// column ordinals.
        /// </summary>
        private static readonly Action<object, object> _dummySetter = (x,y)=>{};
        #endregion


        #region Constructors

        public SqlCeContext(string connectionString, bool transactioned = false, bool reusableConnection = false)
            : this(new SqlCeConnection(connectionString), transactioned, reusableConnection) {}

        /// <summary>
        /// Opens the connection if it is not already open; with transactioned, begins a transaction
        /// at once so commands without an explicit transaction join it.
        /// </summary>
        public SqlCeContext(IDbConnection connection, bool transactioned = false, bool reusableConnection = true) {
            _reusableConnection = reusableConnection;
            if (connection.State != ConnectionState.Open) {
                connection.Open();
            }
            _connection = connection;
            if (transactioned) {
                StartTransaction();
            }
        }

        #endregion

        /// <inheritdoc/>
        ~SqlCeContext()
        {
            // Dispose(false) does no work, so finalization neither closes readers nor rolls back;
            // only an explicit Dispose does.
            Dispose(false);
        }

        /// <summary>
        /// Returns null once the context is disposed.
        /// </summary>
        public IDbConnection Connection => _isDisposed ? null : _connection;

        public IDbTransaction Transaction { get; private set; }

        /// <summary>
        /// Does nothing while a transaction is active; after Commit or Rollback clears it, a new
        /// one can be started.
        /// </summary>
        public void StartTransaction() {
            if (Transaction == null) {
                Connection.Do(x => Transaction = x.BeginTransaction());
            }
        }

        #region Execution Methods

        /// <summary>
        /// These overloads differ only in defaults: throwOnSqlError is true and the context
        /// transaction applies unless one is passed.
        /// </summary>
        public TResult Sql<TResult>(string query, TResult defaultValue, params object[] args) {
            EnsureNotDisposed();
            return Sql(query, defaultValue, throwOnSqlError: true, args: args);
        }

        public TResult Sql<TResult>(string query, TResult defaultValue, DbTransaction transaction, params object[] args) {
            EnsureNotDisposed();
            return Sql(query, defaultValue, throwOnSqlError: true, transaction: transaction, args: args);
        }

        public TResult Sql<TResult>(string query, bool throwOnSqlError, params object[] args) {
            EnsureNotDisposed();
            return Sql<TResult>(query, default, throwOnSqlError, args);
        }

        public TResult Sql<TResult>(string query, TResult defaultValue, bool throwOnSqlError, params object[] args) {
            EnsureNotDisposed();
            return Sql(query, defaultValue, throwOnSqlError, transaction: null, args: args);
        }

        public TResult Sql<TResult>(string query, TResult defaultValue, bool throwOnSqlError, IDbTransaction transaction,
                                    params object[] args) {
            EnsureNotDisposed();
            Func<IDbCommand, object, TResult> execute = ExecuteScalarInternal<TResult>;

            // defaultValue is passed twice: as the result when an error is swallowed, and as
            // state, which ExecuteScalarInternal returns when the scalar is null or DBNull. For
            // example, Sql("SELECT MAX(Id) FROM T", 0) on an empty table returns 0.
            return InvokeSql(query, args, execute, defaultValue, throwOnSqlError, transaction, defaultValue);
        }

        public int SqlNonQuery(string query, params object[] args) {
            EnsureNotDisposed();
            return SqlNonQuery(query, throwOnSqlError: true, args: args);
        }

        public int SqlNonQuery(string query, IDbTransaction transaction, params object[] args) {
            EnsureNotDisposed();
            return SqlNonQuery(query, throwOnSqlError: true, transaction: transaction, args: args);
        }

        public int SqlNonQuery(string query, bool throwOnSqlError, params object[] args) {
            EnsureNotDisposed();
            // -1 is returned when an error is swallowed.
            return InvokeSql(query, args, ExecuteNonQueryInternal, -1, throwOnSqlError);
        }

        public int SqlNonQuery(string query, bool throwOnSqlError, IDbTransaction transaction, params object[] args) {
            EnsureNotDisposed();
            return InvokeSql(query, args, ExecuteNonQueryInternal, -1, throwOnSqlError, transaction);
        }

        [DebuggerStepThrough]
        public TResult InvokeSql<TResult>(string query, object[] args, Func<IDbCommand, object, TResult> returnData,
                                          TResult defualtValue = default, bool throwOnSqlError = true,
                                          IDbTransaction transaction = null, object state = null) {
            // Called before the try block, so an ObjectDisposedException is thrown even when
            // throwOnSqlError is false.
            EnsureNotDisposed();
            try {
                var conn = _connection;
                // A connection closed since construction is reopened before each command.
                if (conn.State == ConnectionState.Closed) {
                    conn.Open();
                }
                using (var cmd = conn.CreateCommand()) {
                    InitializeQuery(cmd, transaction, query, args);
                    return returnData(cmd, state);
                }
            }
            catch {
                // Any exception reaches here, including failures inside returnData such as invalid
                // casts, not only SQL errors; with throwOnSqlError false it is dropped and
                // defualtValue returned.
                if (throwOnSqlError) {
                    throw;
                }
            }
            return defualtValue;
        }

        #endregion

        #region GetRows
        public IEnumerable<T> GetRows<T>(Func<T> objFactory, string query, params object[] args) {
            return GetRows(objFactory, query, false, args);
        }

        public IEnumerable<T> GetRows<T>(Func<T> objFactory, string query, IDbTransaction transaction,
                                         params object[] args)
        {
            return GetRows(objFactory, query, false, transaction, args);
        }
        
        public IEnumerable<T> GetRows<T>(Func<T> objFactory, string query, bool throwOnSqlError, params object[] args) {
            return GetRows(objFactory, query, throwOnSqlError, null, args);
        }

        /// <summary>
        /// An iterator: nothing, including the setter cache lookup and the query itself, runs until
        /// the result is first enumerated. The first row both builds the ordinal setter list and
        /// fills the first object; later rows reuse that list without name lookups.
        /// </summary>
        public IEnumerable<T> GetRows<T>(Func<T> objFactory, string query, bool throwOnSqlError,
                                         IDbTransaction transaction, params object[] args) {

            if (!_entityProcessors.TryGetValue(typeof(T), out var setters)) {
                setters  = InitializeSettersCache<T>();
                _entityProcessors[typeof(T)] = setters;
            }
            var dataRecords = GetDataRecords(query, throwOnSqlError, transaction, args );
            using (IEnumerator<IDataRecord> enumerator = dataRecords.GetEnumerator()) {

            if (!enumerator.MoveNext()) {
                yield break;
            }
            // InitializeColumnCache sets this flag before it returns, so the Wait below returns
            // immediately.
            var waitForInitFlag = new ManualResetEventSlim(false);

            T obj = objFactory();
            List<Action<object,object>> orderedSetters = InitializeColumnCache(enumerator.Current, setters, waitForInitFlag, ref obj);

            yield return obj;

            // make sure only the first run blocks, the second and future will never wait!
            waitForInitFlag.Wait();

            while (enumerator.MoveNext()) {
                IDataRecord currentRow = enumerator.Current;
                obj = objFactory();
                // orderedSetters holds one entry per column of the first row; every row comes from
                // the same reader, so column i always matches setter i.
                for (int i = 0; i < currentRow.FieldCount; i++) {
                    // A NULL becomes the field type's default: an int column gives 0 through
                    // Activator.CreateInstance, a string column gives null. The first row instead
                    // passes null for every NULL.
                    if (currentRow.IsDBNull(i)) {
                        Type fieldType = currentRow.GetFieldType(i);
                        orderedSetters[i](obj, fieldType.IsValueType? Activator.CreateInstance(fieldType): null);
                    } else {
                        orderedSetters[i](obj, currentRow[i]);
                    }
                }
                
                yield return obj;
            }
            }
        }

        public IEnumerable<T> GetRows<T>(string query, params object[] args) where T:new() {
            return GetRows<T>(query, false, args);
        }

        public IEnumerable<T> GetRows<T>(string query, IDbTransaction transaction, params object[] args) where T:new() {
            return GetRows<T>(query, false, transaction, args);
        }

        public IEnumerable<T> GetRows<T>(string query, bool throwOnSqlError, params object[] args) where T : new() {
            return GetRows<T>(query, throwOnSqlError, null, args);
        }

        /// <summary>
        /// Requires a parameterless constructor and creates each row object with new T().
        /// </summary>
        public IEnumerable<T> GetRows<T>(string query, bool throwOnSqlError, IDbTransaction transaction, params object[] args) where T : new() {
            return GetRows(()=> new T(), query, throwOnSqlError, transaction, args);
        }

        /// <summary>
        /// Walks the first row's columns in ordinal order; a column with no matching setter gets
        /// the no-op one, so index i always matches column i. Values are assigned to obj while the
        /// list is built.
        /// </summary>
        private static List<Action<object, object>> InitializeColumnCache<T>(IDataRecord dataRecord, Dictionary<string,  Action<object, object>> setters, ManualResetEventSlim waitForInitFlag, ref T obj )
        {
            
            //initialize the column mapping cache only once.
            var orderedSetters = new List<Action<object, object>>();

            for (int i = 0; i < dataRecord.FieldCount; i++) {
                var fieldName = dataRecord.GetName(i);
                if (!setters.TryGetValue(fieldName, out var subAction)) {
                    subAction = _dummySetter;
                } else {
                    if (dataRecord.IsDBNull(i)) {
                        subAction(obj, null);
                    } else {
                        subAction(obj, dataRecord.GetValue(i));
                    }
                }
                orderedSetters.Add(subAction);
            }

            waitForInitFlag.Set();
            return orderedSetters;
        }

        /// <summary>
        /// Collects the public properties of T and picks a setter for each: its public or
        /// non-public set method, invoked by reflection, else an instance field named
        /// &lt;Name&gt;i__Field on the declaring type. Properties with neither are dropped. Keys
        /// compare case-insensitively, so column USERNAME matches property UserName; two properties
        /// whose names differ only by case make ToDictionary throw ArgumentException.
        /// </summary>
        private static Dictionary<string, Action<object, object>> InitializeSettersCache<T>()
        {
            return typeof(T).GetProperties().Select(  x => {
                                                        Action<object, object> tmpSetter  = null;
                                                        
                                                        MethodInfo setterMethod = x.GetSetMethod() ?? x.GetSetMethod(true);
                                                        if (setterMethod == null) {
                                                            var aaa = string.Format("<{0}>i__Field", x.Name);
                                                            var field =
                                                                x.DeclaringType.GetField(aaa,
                                                                                         BindingFlags.Instance |
                                                                                         BindingFlags.Public |
                                                                                         BindingFlags.NonPublic);
                                                            if (field != null) {
                                                                tmpSetter = field.SetValue;
                                                            }
                                                        } else {
                                                            tmpSetter = (target, value) => setterMethod.Invoke(target, new[] { value });
                                                        }

                                                        return new {
                                                                       Name = GetDbColumnName<T>(x),
                                                                       Setter = tmpSetter
                                                                   };
                                                    }).Where( t => t.Setter != null)
                            .ToDictionary(x => x.Name, x => x.Setter, StringComparer.CurrentCultureIgnoreCase);
        }
        /// <summary>
        /// Column names are the property names unchanged.
        /// </summary>
        private static string GetDbColumnName<T>(PropertyInfo x) {
            return x.Name;
        }


        public IEnumerable<object[]> GetRows(string query, params object[] args) {
            return GetRows(query, false, args);
        }

        public IEnumerable<object[]> GetRows(string query, IDbTransaction transaction, params object[] args) {
            return GetRows(query, false, transaction, args);
        }

        public IEnumerable<object[]> GetRows(string query, bool throwOnSqlError, params object[] args) {
            return GetRows(query, throwOnSqlError, null, args);
        }

        /// <summary>
        /// Each row is copied into a new array, since GetDataRecords yields the same reader object
        /// for every row. A GetValues failure is swallowed unless throwOnSqlError is set, leaving
        /// the array as far as it was filled.
        /// </summary>
        public IEnumerable<object[]> GetRows(string query, bool throwOnSqlError, IDbTransaction transaction, params object[] args) {
            var dataRecords = GetDataRecords(query, throwOnSqlError, transaction, args );

            return dataRecords.Select(dataRecord => {
                                          var values = new object[dataRecord.FieldCount];
                                          try {
                                              dataRecord.GetValues(values);
                                          } catch {
                                              if (throwOnSqlError) {
                                                  throw;
                                              }
                                          }
                                          return values;
                                      });
        }
        #endregion


        #region GetDataReader

        public IDataReader GetDataReader(string query, params object[] args) {
            return GetDataReader(query, throwOnSqlError: false, transaction: null, args: args);
        }

        public IDataReader GetDataReader(string query, IDbTransaction transaction, params object[] args) {
            return GetDataReader(query, throwOnSqlError: false, transaction: transaction, args: args);
        }

        public IDataReader GetDataReader(string query, bool throwOnSqlError, params object[] args) {
            return GetDataReader(query, throwOnSqlError, null, args);
        }

        public IDataReader GetDataReader(string query, bool throwOnSqlError, IDbTransaction transaction, params object[] args) {
            EnsureNotDisposed();
            var conn = _connection;
            if (conn.State == ConnectionState.Closed) {
                conn.Open();
            }
            // Disposing the command does not close the returned reader; the caller owns it, and
            // the weak reference lets CloseAllReaders close it if it is still alive at Commit,
            // Rollback or Dispose.
            using (var cmd = conn.CreateCommand()) {
                InitializeQuery(cmd, transaction, query, args);
                IDataReader dataReader = cmd.ExecuteReader();
                _readers.Add(new WeakReference(dataReader));

                return dataReader;

            }
        }

        private readonly List<WeakReference> _readers = new List<WeakReference>(); 

        #endregion

        #region GetDataRecords
        public IEnumerable<IDataRecord> GetDataRecords(string query, params object[] args) {
            return GetDataRecords(query, false, args);
        }

        public IEnumerable<IDataRecord> GetDataRecords(string query, IDbTransaction transaction, params object[] args) {
            return GetDataRecords(query, false, transaction, args);
        }

        public IEnumerable<IDataRecord> GetDataRecords(string query, bool throwOnSqlError, params object[] args) {
            return GetDataRecords(query, throwOnSqlError, null, args);
        }

        /// <summary>
        /// Yields the single reader repeatedly, so a record is valid only until the next MoveNext;
        /// values must be copied before advancing.
        /// </summary>
        public IEnumerable<IDataRecord> GetDataRecords(string query, bool throwOnSqlError, IDbTransaction transaction, params object[] args) {

            var reader = GetDataReader(query, throwOnSqlError, transaction, args);
            using (reader) {
                while (reader.Read()) {
                    yield return reader;
                }
            }

            // Runs only after the loop ends normally; it drops this reader's entry and any whose
            // reader has already been collected.
            _readers.RemoveAll( x => !x.IsAlive ||  x.Target == reader);
        } 
        #endregion


        private TResult ExecuteScalarInternal<TResult>(IDbCommand x, object state) {
            EnsureNotDisposed();
            var obj = x.ExecuteScalar();
            // The cast is an unboxing conversion, so the scalar must already be of type TResult; a
            // mismatch throws InvalidCastException, which InvokeSql rethrows or swallows per
            // throwOnSqlError.
            return obj == null || obj is DBNull ? (TResult)state : (TResult)obj;
        }

        private int ExecuteNonQueryInternal(IDbCommand command, object state)
        {
            EnsureNotDisposed();
            return command.ExecuteNonQuery();
        }

        private void InitializeQuery(IDbCommand cmd, IDbTransaction transaction, string query, params object[] args) {
            EnsureNotDisposed();
            if (args.Length > 0) {
                query = ProcessParameters(cmd, query, args);
            }
            cmd.CommandText = query;
            // An explicit transaction wins over the context's own; with neither, the command runs
            // without one.
            cmd.Transaction = transaction ?? Transaction;
        }

        private string ProcessParameters(IDbCommand cmd, string query, params object[] args) {
            EnsureNotDisposed();
            var dynamicArgs = new object[args.Length];
            var index = 0;

            // A single NamedObjectCollection switches to named parameters: each key becomes the
            // parameter name, and list elements get key_0, key_1 and so on.
            if ((args.Length == 1) && (args[0] is NamedObjectCollection)) {
                var namedArgs = args[0] as NamedObjectCollection;
                foreach (string key in namedArgs.Keys) {
                    var value = namedArgs[key];
                    if ((value is IEnumerable) && !(value is string)) {
                        var inParams = new List<string>();
                        foreach (var subValue in (value as IEnumerable))
                        {
                            var dbParameter = CreateNewParameter(cmd, subValue, $"{key}_{inParams.Count}");
                            cmd.Parameters.Add(dbParameter);
                            inParams.Add($"@{dbParameter.ParameterName}");
                        }
                        dynamicArgs[index++] = string.Join(",", inParams);
                    } else {
                        var newParameter = CreateNewParameter(cmd, value, key);
                        cmd.Parameters.Add(newParameter);
                        dynamicArgs[index++] = $"@{newParameter.ParameterName}";
                    }
                }
            } else {
                foreach(var item in args) {
                    if ((item is IEnumerable) && !(item is string)) {
                        var inParams = new List<string>();
                        foreach(var subItem in (item as IEnumerable)) {
                            var dbParameter = CreateNewParameter(cmd, subItem);
                            cmd.Parameters.Add(dbParameter);
                            inParams.Add($"@{dbParameter.ParameterName}");
                        }
                        dynamicArgs[index++] = string.Join(",", inParams);
                    }else {
                        var newParameter = CreateNewParameter(cmd, item);
                        cmd.Parameters.Add(newParameter);
                        dynamicArgs[index++] = $"@{newParameter.ParameterName}";
                    }
                }
            }
            // When arguments are given, literal braces in the query must be doubled, since
            // string.Format reads them as placeholders.
            query = string.Format(query, dynamicArgs);
            return query;
        }

        private IDbDataParameter CreateNewParameter(IDbCommand cmd, object value, string name = null) {
            EnsureNotDisposed();
            var newParameter = cmd.CreateParameter();
            
            // Unnamed parameters are numbered by how many the command already holds, giving p0, p1
            // and so on.
            newParameter.ParameterName = name?? "p" + cmd.Parameters.Count;
            newParameter.Value = value;
            return newParameter;
        }

        #region IDispose

        private bool _isDisposed;

        private void EnsureNotDisposed() {
            if (_isDisposed) {
                throw new ObjectDisposedException(GetType().FullName);
            }
        }

        /// <summary>
        /// Marks the context disposed first, then closes tracked readers, rolls back any
        /// transaction not committed, and disposes the connection only if it is not reusable.
        /// </summary>
        protected void Dispose(bool isDisposing) {
            if (isDisposing) {
                _isDisposed = true;
                CloseAllReaders();
                Rollback();
                if (!_reusableConnection) {
                    _connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Every entry is removed; only those whose reader is still alive are closed.
        /// </summary>
        private void CloseAllReaders() {
            _readers.RemoveAll(x => {
                if (x.IsAlive) {
                    (x.Target as IDataReader).Do(t => t.Close());
                }
                return true;
            });
        }

        public void Dispose() {
            Dispose(true);
        }
        #endregion

        #region IDbTransaction

        /// <summary>
        /// Tracked readers are closed before committing; the transaction is then disposed and
        /// cleared so StartTransaction can begin another.
        /// </summary>
        public void Commit() {
            Transaction.Do(x => {
                using (x) {
                    CloseAllReaders();
                    x.Commit();
                }
            });
            Transaction = null;
        }

        public IsolationLevel IsolationLevel {
            get {
                // Unspecified is the fallback value when there is no transaction.
                return Transaction.Return(x => x.IsolationLevel, IsolationLevel.Unspecified);
            }   
        }

        /// <summary>
        /// Same order as Commit; Dispose calls this, so uncommitted work is rolled back when the
        /// context is disposed.
        /// </summary>
        public void Rollback() {
            Transaction.Do(x => {
                using (x) {
                    CloseAllReaders();
                    x.Rollback();
                }
            });
            Transaction = null;
        }

        #endregion
    }
}
