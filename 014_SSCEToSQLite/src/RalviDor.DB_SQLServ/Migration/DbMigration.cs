/*
 * Builds a generic migration by calling the supplied factory once and wrapping the context it
 * returns.
 */
#region Imports

using System;
using System.Data.Entity;

#endregion

namespace Dorleria.RalviDor.DB.Migrations {
    internal static class DbMigration {
        #region Public Methods

        public static DbMigration<T> Create<T>(Func<T> factory) where T : DbContext {
            return new DbMigration<T>(factory());
        }

        #endregion

    }
}
