// Stand-in for SQL Server Compact 4.0's SqlCeParameterCollection (Windows-only, not served): the parameters of a
// command, kept in step with the SQLite command's own.
namespace System.Data.SqlServerCe
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Data.SQLite;
    using System.Linq;

    public sealed class SqlCeParameterCollection : DbParameterCollection
    {
        private readonly SQLiteParameterCollection _inner;
        private readonly List<SqlCeParameter> _items;

        internal SqlCeParameterCollection(SQLiteParameterCollection inner)
        {
            _inner = inner;
            _items = inner.Cast<SQLiteParameter>().Select(p => new SqlCeParameter(p)).ToList();
        }

        public new SqlCeParameter this[int index] { get => _items[index]; set => SetParameter(index, value); }

        public new SqlCeParameter this[string parameterName] { get => _items[IndexOf(parameterName)]; set => SetParameter(parameterName, value); }

        public override int Count => _items.Count;

        public override object SyncRoot => ((ICollection)_items).SyncRoot;

        public SqlCeParameter Add(SqlCeParameter value)
        {
            Add((object)value);
            return value;
        }

        public SqlCeParameter Add(string parameterName, SqlDbType type) => Add(new SqlCeParameter(parameterName, type));

        public SqlCeParameter AddWithValue(string parameterName, object value) => Add(new SqlCeParameter(parameterName, value));

        public override int Add(object value)
        {
            var parameter = (SqlCeParameter)value;
            _items.Add(parameter);
            _inner.Add(parameter.Inner);
            return _items.Count - 1;
        }

        public override void AddRange(Array values)
        {
            foreach (var value in values) Add(value);
        }

        public override void Clear()
        {
            _items.Clear();
            _inner.Clear();
        }

        public override bool Contains(object value) => _items.Contains(value as SqlCeParameter);

        public override bool Contains(string value) => IndexOf(value) >= 0;

        public override void CopyTo(Array array, int index) => ((ICollection)_items).CopyTo(array, index);

        public override IEnumerator GetEnumerator() => _items.GetEnumerator();

        public override int IndexOf(object value) => _items.IndexOf(value as SqlCeParameter);

        public override int IndexOf(string parameterName) =>
            _items.FindIndex(p => string.Equals(p.ParameterName, parameterName, StringComparison.OrdinalIgnoreCase));

        public override void Insert(int index, object value)
        {
            var parameter = (SqlCeParameter)value;
            _items.Insert(index, parameter);
            _inner.Insert(index, parameter.Inner);
        }

        public override void Remove(object value) => RemoveAt(IndexOf(value));

        public override void RemoveAt(int index)
        {
            _items.RemoveAt(index);
            _inner.RemoveAt(index);
        }

        public override void RemoveAt(string parameterName) => RemoveAt(IndexOf(parameterName));

        protected override DbParameter GetParameter(int index) => _items[index];

        protected override DbParameter GetParameter(string parameterName) => this[parameterName];

        protected override void SetParameter(int index, DbParameter value)
        {
            _items[index] = (SqlCeParameter)value;
            _inner[index] = _items[index].Inner;
        }

        protected override void SetParameter(string parameterName, DbParameter value) => SetParameter(IndexOf(parameterName), value);
    }
}
