using System;
using System.Data.Entity;
using System.Data.SqlServerCe;
using Dorleria.NetExam.Infrastructure.Entities;

namespace Dorleria.NetExam.Infrastructure.SqlCE.Migrations
{
    partial class DbMigration<T> :IDisposable where T:DbContext
    {
    }
}
