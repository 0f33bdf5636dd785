/*
 * Design-time subclass of the filter view model, built only through the base parameterless
 * constructor.
 */
namespace Dorleria.NetExam.ViewModels
{
    public class DesignTimePrintStudentFormFilterViewModel : PrintStudentFormFilterViewModel
    {
        #region Constructors

        public DesignTimePrintStudentFormFilterViewModel()
            : base()
        {

        }

        #endregion
    }
}
