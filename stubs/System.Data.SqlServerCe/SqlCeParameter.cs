// Stand-in for SQL Server Compact 4.0's SqlCeParameter (Windows-only, not served): an SQLite parameter typed by SqlDbType.
namespace System.Data.SqlServerCe
{
    using System.Data.Common;
    using System.Data.SQLite;

    public sealed class SqlCeParameter : DbParameter, ICloneable
    {
        private SqlDbType _sqlDbType = SqlDbType.NVarChar;

        public SqlCeParameter() : this(new SQLiteParameter())
        {
        }

        public SqlCeParameter(string parameterName, object value) : this()
        {
            ParameterName = parameterName;
            Value = value;
        }

        public SqlCeParameter(string parameterName, SqlDbType dbType) : this()
        {
            ParameterName = parameterName;
            SqlDbType = dbType;
        }

        public SqlCeParameter(string parameterName, SqlDbType dbType, int size, ParameterDirection direction, bool isNullable,
            byte precision, byte scale, string sourceColumn, DataRowVersion sourceVersion, object value) : this(parameterName, dbType)
        {
            Size = size;
            Direction = direction;
            IsNullable = isNullable;
            Precision = precision;
            Scale = scale;
            SourceColumn = sourceColumn;
            SourceVersion = sourceVersion;
            Value = value;
        }

        internal SqlCeParameter(SQLiteParameter inner)
        {
            Inner = inner;
        }

        internal SQLiteParameter Inner { get; }

        public SqlDbType SqlDbType
        {
            get => _sqlDbType;
            set
            {
                _sqlDbType = value;
                Inner.DbType = ToDbType(value);
            }
        }

        /// <summary>
        /// Setting DbType here changes only the SQLite parameter and leaves SqlDbType as it was,
        /// whereas SqlCeParameter keeps the two in step.
        /// </summary>
        public override DbType DbType { get => Inner.DbType; set => Inner.DbType = value; }

        public override ParameterDirection Direction { get => Inner.Direction; set => Inner.Direction = value; }

        public override bool IsNullable { get => Inner.IsNullable; set => Inner.IsNullable = value; }

        public override string ParameterName { get => Inner.ParameterName; set => Inner.ParameterName = value; }

        public override int Size { get => Inner.Size; set => Inner.Size = value; }

        public override string SourceColumn { get => Inner.SourceColumn; set => Inner.SourceColumn = value; }

        public override bool SourceColumnNullMapping { get => Inner.SourceColumnNullMapping; set => Inner.SourceColumnNullMapping = value; }

        public override DataRowVersion SourceVersion { get => Inner.SourceVersion; set => Inner.SourceVersion = value; }

        public override object Value { get => Inner.Value; set => Inner.Value = value; }

        /// <summary>
        /// Only the SQLite parameter is reset, and _sqlDbType keeps its last value, whereas
        /// SqlCeParameter returns SqlDbType to its default too.
        /// </summary>
        public override void ResetDbType() => Inner.ResetDbType();

        public object Clone() => new SqlCeParameter((SQLiteParameter)Inner.Clone()) { _sqlDbType = _sqlDbType };

        private static DbType ToDbType(SqlDbType type)
        {
            switch (type)
            {
                case SqlDbType.UniqueIdentifier: return DbType.Guid;
                case SqlDbType.Bit: return DbType.Boolean;
                case SqlDbType.TinyInt: return DbType.Byte;
                case SqlDbType.SmallInt: return DbType.Int16;
                case SqlDbType.Int: return DbType.Int32;
                case SqlDbType.BigInt: return DbType.Int64;
                case SqlDbType.Real: return DbType.Single;
                case SqlDbType.Float: return DbType.Double;
                case SqlDbType.Decimal:
                case SqlDbType.Money: return DbType.Decimal;
                case SqlDbType.DateTime: return DbType.DateTime;
                case SqlDbType.Binary:
                case SqlDbType.VarBinary:
                case SqlDbType.Image:
                case SqlDbType.Timestamp: return DbType.Binary;
                default: return DbType.String;
            }
        }
    }
}
