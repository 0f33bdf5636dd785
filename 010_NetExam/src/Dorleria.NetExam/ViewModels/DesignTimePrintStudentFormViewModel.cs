/*
 * Design-time subclass that calls only the protected parameterless base constructor, so no
 * services are set.
 */
using SharedNetExam;

namespace Dorleria.NetExam.ViewModels
{
    public class DesignTimePrintStudentFormViewModel : PrintStudentFormViewModel
    {
        #region Constructors

        public DesignTimePrintStudentFormViewModel()
            : base()
        {
        }

        #endregion
    }
}
