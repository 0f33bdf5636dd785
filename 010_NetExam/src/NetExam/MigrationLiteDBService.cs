using Dorleria.NetExam.Models.Test;
using Dorleria.NetExam.Models.Themes;
using Dorleria.NetExam.Models.Custom;
using Dorleria.NetExam.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Catel;
using Catel.Windows;
using System.Windows;
using Dorleria.NetExam.Properties;
using System.Windows.Controls;
using Dorleria.NetExam.DB.Entities;
using System.Data.SqlServerCe;
using Dorleria.NetExam.Service;
using Catel.IoC;
using Dorleria.NetExam.DB;
using System.Data.Entity;
using Dorleria.NetExam.Common;
using LiteDB;

namespace Dorleria.NetExam
{
    public interface IMigrationLiteDBService
    {
        void Migrate();

        void Close();

        bool HasIncrementalDB { get; }

        int CurrentDbVersion { get; }

        int LastAvailableVersion { get; }
    }
}
