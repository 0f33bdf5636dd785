/*
 * Supplies a design-time report view model whose testing type carries a fixed sample name.
 */
namespace Dorleria.NetExam.ViewModels;

using Models;

public class DesignTimeStudentReportViewModel : StudentReportViewModel
{
    public DesignTimeStudentReportViewModel()
    {
        TestingType = new TestSettingsBase.TestType() { Name = "Внутренний зачёт" };
    }
}
