/*
 * Makes StudentControlModel constructible through a public constructor that takes no services.
 */
namespace Dorleria.NetExam.Models
{
    public class DesignTimeStudentControlModel : StudentControlModel
    {
        #region Constructors and Destructors

        public DesignTimeStudentControlModel()
        {
        }

        #endregion
    }
}
