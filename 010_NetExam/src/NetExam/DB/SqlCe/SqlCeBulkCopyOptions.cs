using System;

namespace Dorleria.NetExam.DB.SqlCe
{
    /// <summary>
    ///     Contains values that represent options for SqlCeBulkCopy
    ///     (partial copy of System.Data.SqlClient.SqlBulkCopyOptions)
    /// </summary>
    [Flags]
    public enum SqlCeBulkCopyOptions
    {
        /// <summary>
        ///     Default options
        /// </summary>
        Default = 0,

        /// <summary>
        ///     Preserve source identity values. When not specified, identity values are assigned by the destination.
        /// </summary>
        KeepIdentity = 1 << 0,

        /// <summary>
        ///     Preserve null values in the destination table regardless of the settings for default values.
        ///     When not specified, null values are replaced by default values where applicable
        /// </summary>
        KeepNulls = 1 << 3,

        /// <summary>
        ///     Indicates that rows should be skipped rather than for duplicates.
        /// </summary>
        SkipFailureRows = 1 << 4
    }
}
