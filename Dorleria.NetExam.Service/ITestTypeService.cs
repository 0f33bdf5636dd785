/*
 * Supplies the test types; TestSettingsBaseViewModel loads this list in its constructor.
 */
using System.Collections.Generic;
using static Dorleria.NetExam.Models.TestSettingsBase;

namespace Dorleria.NetExam.Service
{
    public interface ITestTypeService
    {
        IList<TestType> GetTypesList();
    }
}
