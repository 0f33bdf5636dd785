/*
 * Provides a fluent SELECT builder over SqlCeContext: Select or SelectAll creates a
 * SqlQueryBuilder, From sets the table, Where ANDs condition trees together, WithinTransaction
 * picks the transaction, and GetOne or GetMany render the SQL and run it. Every step returns the
 * same builder object behind a different interface, and the later extension methods cast it back
 * to reach its state. Rendering writes the WHERE text into a StringBuilder while collecting
 * parameter values into a NamedObjectCollection, which goes to SqlCeContext.GetRows as the only
 * argument.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

using Dorleria.RalviDor.DB.Migrations.Sql;
using Dorleria.Toolkit.Collections;
using Dorleria.Toolkit.Extensions;
using Dorleria.Toolkit.Patterns;

#endregion

namespace Dorleria.RalviDor.DB.Migrations {
    static class SqlContextExtensions {

        #region Public Methods

        /// <summary>
        /// An empty field list makes GetQuery emit SELECT *.
        /// </summary>
        public static ISqlFieldsToSelect SelectAll(this SqlCeContext ceContext) {
            return ceContext.Select(Array.Empty<string>());
        }

        public static ISqlFieldsToSelect Select(this SqlCeContext ceContext,  params string[] fields) {
            return new SqlQueryBuilder(ceContext, fields);
        }

        /// <summary>
        /// The casts assume the object came from Select; any other implementation of these
        /// interfaces throws InvalidCastException. From sets the table on the builder itself and
        /// returns that same object.
        /// </summary>
        public static ISqlExecutableQuery From(this ISqlFieldsToSelect field, string tableName) {
            ((SqlQueryBuilder)field).From = tableName;
            return (ISqlExecutableQuery)field;
        }

        /// <summary>
        /// Returns the first mapped row, or default(T) (null for reference types) when there are no
        /// rows; entityDefinition creates each instance instead of new T().
        /// </summary>
        public static T GetOne<T>(this ISqlSelectQuery query, Func<T> entityDefinition) where T : new() {
            return ((SqlQueryBuilder)query).Get<T>(entityDefinition);

        }

        public static T GetOne<T>(this ISqlSelectQuery query) where T : new() {
            return ((SqlQueryBuilder) query).Get<T>();
        }

        public static ISqlSelectQuery WithinTransaction(this ISqlSelectQuery query, IDbTransaction transaction) {
            ((SqlQueryBuilder) query).Transaction = transaction;
            return query;
        }

        /// <summary>
        /// The SQL text is built now, but rows are read lazily by GetRows, only as the result is
        /// enumerated.
        /// </summary>
        public static IEnumerable<T> GetMany<T>(this ISqlSelectQuery query, Func<T> entityDefinition) where T:new() {
            return ((SqlQueryBuilder)query).Select(entityDefinition);

        }

        public static IEnumerable<T> GetMany<T>(this ISqlSelectQuery query) where T:new() {
            return ((SqlQueryBuilder)query).Select<T>();

        }

        /// <summary>
        /// Calling Where more than once combines the conditions with AND, as ExecuteWhereBuilder
        /// shows.
        /// </summary>
        public static ISqlSelectQuery Where(this ISqlSelectQuery query, Action<IWhereStatementBuilder> expression) {
            ((SqlQueryBuilder)query).ExecuteWhereBuilder(expression);
            return query;
        }

        #endregion

        #region Nested Types

        private class SqlQueryBuilder : ISqlFieldsToSelect,
                                        ISqlExecutableQuery,
                                        ISqlSelectQuery {

            #region Constructors

            public SqlQueryBuilder(SqlCeContext ceContext, string[] fields) {
                _ceContext = ceContext;
                _fields = fields ?? new string[0];
            }

            #endregion

            #region Fields

            private readonly SqlCeContext _ceContext;
            private readonly string[] _fields;
            private readonly WhereBuilder _builder = new WhereBuilder();

            #endregion

            #region Properties

            public string From { get; set; }

            public IDbTransaction Transaction { get; set; }

            #endregion

            #region Public Methods

            /// <summary>
            /// Builds the statement text; parameter values produced by the WHERE tree are added to
            /// args, which the caller passes along with the query. With no From set, ??? is written
            /// in place of the table name.
            /// </summary>
            private string GetQuery(NamedObjectCollection args) {
                StringBuilder sb = new StringBuilder("SELECT ");

                sb.Append(_fields.Length == 0 ? "* " : string.Join(", ", _fields));
                sb.AppendLine().Append("FROM ");
                sb.AppendLine(string.IsNullOrWhiteSpace(From) ? "???" : From);

                if (!_builder.IsEmpty) {
                    sb.Append("WHERE ");
                    _builder.Visit(args, sb);
                }

                return sb.ToString();
            }

            public override string ToString() {
                var args = new NamedObjectCollection();
                return GetQuery(args);
            }

            internal T Get<T>(Func<T> entityDefinition) where T : new() {
                return Select(entityDefinition).FirstOrDefault();
            }

            internal T Get<T>() where T: new() {
                return Select<T>().FirstOrDefault();
            }

            internal IEnumerable<T> Select<T>() where T:new() {
                var args = new NamedObjectCollection();
                string query = GetQuery(args);
                return _ceContext.GetRows(() => new T(), query, Transaction, args);
            }

            internal IEnumerable<T> Select<T>(Func<T> entityDefinition) where T:new() {
                var args = new NamedObjectCollection();
                string query = GetQuery(args);
                return _ceContext.GetRows(entityDefinition, query, Transaction, args);
            }

            /// <summary>
            /// The callback fills a fresh builder, so a callback that adds nothing changes nothing;
            /// a non-empty result is ANDed onto the existing tree. For example, Where(a) followed
            /// by Where(b) leaves SqlAnd(a, b).
            /// </summary>
            internal void ExecuteWhereBuilder(Action<IWhereStatementBuilder> expression) {
                var tmpBuilder = new WhereBuilder();
                expression(tmpBuilder);
                if (!tmpBuilder.IsEmpty) {
                    _builder.JoinWith(tmpBuilder);
                }
                
            }
            #endregion

            private class WhereBuilder : IWhereStatementBuilder, IVisitor<NamedObjectCollection, StringBuilder> {
                private IWhereExpressionTree _tree;
                public bool IsEmpty => _tree == null;

                /// <summary>
                /// Taking the other tree directly when this one is empty avoids an SqlAnd with a
                /// null side.
                /// </summary>
                internal void JoinWith(WhereBuilder builder) {
                    _tree = IsEmpty ? builder._tree : new SqlAnd(_tree, builder._tree);
                }

                /// <summary>
                /// Rendering is delegated to the tree, which must implement the visitor interface
                /// to write its text.
                /// </summary>
                public void Visit(NamedObjectCollection parameters, StringBuilder builder) {
                    (_tree as IVisitor<NamedObjectCollection, StringBuilder>).Do(x => x.Visit(parameters, builder));
                }
            }
        }

        #endregion
    }
}
