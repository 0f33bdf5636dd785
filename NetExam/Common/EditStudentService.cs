/*
 * Edits a student. It finds the matching entity among the active students of the model's group and
 * opens the edit dialog on that entity. It then maps the entity back onto the passed model.
 */
using System.Linq;
using AutoMapper;
using Dorleria.NetExam.Forms;
using Dorleria.NetExam.Models;
using Dorleria.NetExam.Service;

namespace Dorleria.NetExam.Common
{
    /// <summary>Открывает EditStudentForm для курсанта и переносит сохраненное в его модель.</summary>
    public class EditStudentService : IEditStudentService
    {
        private readonly IStudentService _studentService;

        public EditStudentService(IStudentService studentService)
        {
            _studentService = studentService;
        }

        public void EditDialogShow(StudentModel student)
        {
            // First throws if the student is not among the active students of that group.
            var entity = _studentService.GetActiveStudentsByGroupId(student.GroupId).First(s => s.Id == student.Id);
            EditStudentForm.EditDialogShow(entity);
            Mapper.Map(entity, student);
        }
    }
}
