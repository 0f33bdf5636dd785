using Dorleria.NetExam.Models;

namespace Dorleria.NetExam.Service
{
    /// <summary>Правка курсанта (реализация с окном EditStudentForm — EditStudentService — в приложении WPF).</summary>
    public interface IEditStudentService
    {
        /// <summary>
        /// Opens the edit dialog for the given student.
        /// </summary>
        void EditDialogShow(StudentModel student);
    }
}
