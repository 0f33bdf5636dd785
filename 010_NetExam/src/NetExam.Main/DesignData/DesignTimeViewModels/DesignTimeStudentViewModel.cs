/*
 * Wraps a supplied student model in a student view model by assigning its Student property.
 */
using Dorleria.NetExam.Models;

namespace Dorleria.NetExam.ViewModels
{
    public class DesignTimeStudentViewModel : StudentViewModel
    {
        public DesignTimeStudentViewModel(StudentModel student)
        {
            Student = student;
        }
    }
}
