/*
 * An empty view model with only a parameterless constructor and no state or behaviour.
 */
namespace Dorleria.NetExam.ViewModels;

public class DisignTimeStudentDistributionViewModel
{
    public DisignTimeStudentDistributionViewModel() { }
}
