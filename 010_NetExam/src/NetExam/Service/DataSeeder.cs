/*
 * Contract with a single Seed method whose behaviour is driven by a SeederOptions argument.
 */
using Bogus;
using Bogus.DataSets;
using Dorleria.NetExam.DB;
using Dorleria.NetExam.DB.Entities;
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
