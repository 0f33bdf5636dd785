/*
 * Catel model with a single observable flag, IsCreateTestMode, registered without a default so it
 * starts as false.
 */
using Catel.Data;

namespace Dorleria.NetExam.Models
{
    public class InstructorPageControlModel : ModelBase
    {
        public static readonly PropertyData IsCreateTestModeProperty = RegisterProperty(nameof(IsCreateTestMode), typeof(bool));

        public bool IsCreateTestMode
        {
            get { return GetValue<bool>(IsCreateTestModeProperty); }
            set { SetValue(IsCreateTestModeProperty, value); }
        }
    }
}
