using Bogus;
using Bogus.DataSets;
using Dorleria.NetExam.DB;
using Dorleria.NetExam.DB.Entities;
using Dorleria.NetExam.DB.Repositories;
using Dorleria.NetExam.Models.TestJournal;
using Dorleria.NetExam.Models.Themes;
using Catel.IoC;
using Dorleria.NetExam.Common;
using Dorleria.NetExam.DB.Migrations;

namespace Dorleria.NetExam.Service
{
    public interface IDataSeeder
    {
        void Seed(SeederOptions options);
    }
}
