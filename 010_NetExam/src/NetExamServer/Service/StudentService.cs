/*
 * Handles student records through the user database service: duplicate checks, listings of active
 * students and document issuers, archiving, removal and adding. Archiving and removal first look
 * at the student's exam enrolments. They detach the student from exams through the exam and
 * exam-student services only when none of those enrolments belongs to an exam whose instructor is
 * of type Self. Adding and removing raise CollectionChanged; archiving does not. SaveChanges
 * forwards to the user database service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorleria.NetExam.DB;
using Dorleria.NetExam.DB.Entities;
using Dorleria.Toolkit.Extensions;

namespace Dorleria.NetExam.Service
{
    /// <summary>
    /// Сервис для работы с денными обучаемого
    /// </summary>
    public class StudentService : IStudentService
    {
        private readonly IUserDbService _userDbService;
        private readonly IExamService _examService;
        private readonly IExamStudentService _examStudentService;

        public StudentService(IUserDbService userDbService, IExamService examService, IExamStudentService examStudentService)
        {
            _userDbService = userDbService;
            _examService = examService;
            _examStudentService = examStudentService;
        }

        /// <summary>
        /// Проверка дубликата среди обучающихся
        /// </summary>
        /// <param name="student">редактируемые параметры обучающегося</param>
        public bool FindStudentDuplicate(Student student)
        {
            // A match needs a different Id, so an edited student never matches its own stored
            // record. It also needs the same category, the exact same first, middle and last
            // names, and dates compared by day, month and year only, so time parts are ignored;
            // two null dates also match. For DocSerial and DocNumber, a null on one side matches a
            // blank or whitespace-only value on the other, so a stored "  " against a new null
            // counts as equal. Otherwise the two strings must be equal.
            return _userDbService.SelectStudents()
                .Any(g => g.Id != student.Id
                          && g.CategoryType == student.CategoryType
                          && g.FirstName.Equals(student.FirstName)
                          && g.MidName.Equals(student.MidName)
                          && g.LastName.Equals(student.LastName)
                          && ((g.Birthday == null && student.Birthday == null)
                              || (g.Birthday.Value.Day == student.Birthday.Value.Day
                                  && g.Birthday.Value.Month == student.Birthday.Value.Month
                                  && g.Birthday.Value.Year == student.Birthday.Value.Year))
                          && ((g.DocDt == null && student.DocDt == null)
                              || (g.DocDt.Value.Day == student.DocDt.Value.Day
                                  && g.DocDt.Value.Month == student.DocDt.Value.Month
                                  && g.DocDt.Value.Year == student.DocDt.Value.Year))
                          && ((g.DocSerial == null && student.DocSerial == null)
                              || (g.DocSerial != null && g.DocSerial.Trim().Equals("") && student.DocSerial == null)
                              || (g.DocSerial == null && student.DocSerial != null &&
                                  student.DocSerial.Trim().Equals(""))
                              || (g.DocSerial.Equals(student.DocSerial)))
                          && ((g.DocNumber == null && student.DocNumber == null)
                              || (g.DocNumber != null && g.DocNumber.Trim().Equals("") && student.DocNumber == null)
                              || (g.DocNumber == null && student.DocNumber != null &&
                                  student.DocNumber.Trim().Equals(""))
                              || (g.DocNumber.Equals(student.DocNumber))));
        }

        /// <summary>
        /// Проверка дубликата среди обучающихся
        /// </summary>
        /// <param name="student">редактируемые параметры обучающегося</param>
        public bool FindStudentDuplicateByStudent(Student student)
        {
            // Uses the same predicate as FindStudentDuplicate, so both give the same answer for
            // the same student.
            return _userDbService.SelectStudents()
                .Any(g => g.Id != student.Id
                          && g.CategoryType == student.CategoryType
                          && g.FirstName.Equals(student.FirstName)
                          && g.MidName.Equals(student.MidName)
                          && g.LastName.Equals(student.LastName)
                          && ((g.Birthday == null && student.Birthday == null)
                              || (g.Birthday.Value.Day == student.Birthday.Value.Day
                                  && g.Birthday.Value.Month == student.Birthday.Value.Month
                                  && g.Birthday.Value.Year == student.Birthday.Value.Year))
                          && ((g.DocDt == null && student.DocDt == null)
                              || (g.DocDt.Value.Day == student.DocDt.Value.Day
                                  && g.DocDt.Value.Month == student.DocDt.Value.Month
                                  && g.DocDt.Value.Year == student.DocDt.Value.Year))
                          && ((g.DocSerial == null && student.DocSerial == null)
                              || (g.DocSerial != null && g.DocSerial.Trim().Equals("") && student.DocSerial == null)
                              || (g.DocSerial == null && student.DocSerial != null &&
                                  student.DocSerial.Trim().Equals(""))
                              || (g.DocSerial.Equals(student.DocSerial)))
                          && ((g.DocNumber == null && student.DocNumber == null)
                              || (g.DocNumber != null && g.DocNumber.Trim().Equals("") && student.DocNumber == null)
                              || (g.DocNumber == null && student.DocNumber != null &&
                                  student.DocNumber.Trim().Equals(""))
                              || (g.DocNumber.Equals(student.DocNumber))));
        }

        public IEnumerable<Student> GetActiveStudents()
        {
            // Active means not archived and not in the DOPOG category, with the stored
            // CategoryType compared against the TicketCategories enum value.
            return _userDbService.SelectStudents()
                .Where(s => !s.IsArchive && s.CategoryType != (int) TicketCategories.DOPOG).Wrap();
        }

        /// <summary>
        /// Получить все имена организаций выдавающих паспорт
        /// </summary>
        public IEnumerable<string> GetDocumentOrganizations()
        {
            // Null issuer names become empty strings before Distinct, so all students without one
            // collapse into a single "" entry.
            return _userDbService.SelectStudents().Select(s => s.DocOrg ?? "").Distinct().Wrap();
        }

        public bool HaveStudent(Guid studentId)
        {
            return _userDbService.SelectStudents().Any(e => e.Id == studentId);
        }

        /// <summary>
        /// Перезагрузить данные обучающегося
        /// </summary>
        /// <param name="student">обучающийся</param>
        public void ReloadEntity(Student student)
        {
            _userDbService.ReloadEntity(student);
        }

        /// <summary>
        /// Убрать обучающегося в архив
        /// </summary>
        /// <param name="student">обучающийся</param>
        public void ArchiveStudent(Student student)
        {
            student.IsArchive = true;
            // All is true for a student with no exam rows, so the removal calls run for such a
            // student. If any enrolment belongs to an exam whose instructor is of type Self, the
            // student keeps every exam link and is only flagged as archived.
            if (_userDbService.SelectExamStudents().Where(item => item.StudentId == student.Id).All(s => s.Exam.Instructor.UserType != (short)InstructorType.Self))
            {
            _examService.RemoveStudentToExamsByStudentId(student.Id);
            _examStudentService.RemoveExamStudentsByStudentId(student.Id);
        }
        }

        /// <summary>
        /// Удалить обучающегося
        /// </summary>
        /// <param name="student">обучающийся</param>
        public void RemoveStudent(Student student)
        {
            //Признак удаления
            student.IsArchive = true;
            // Uses the same Self-instructor gate as archiving. With such an enrolment, the record
            // is not deleted and is only flagged as archived, yet the Remove event below still
            // fires.
            if (_userDbService.SelectExamStudents().Where(item => item.StudentId == student.Id).All(s => s.Exam.Instructor.UserType != (short)InstructorType.Self))
            {
            _examService.RemoveStudentToExamsByStudentId(student.Id);
            _examStudentService.RemoveExamStudentsByStudentId(student.Id);
            // The student row is deleted by Id after its exam links have been removed.
            _userDbService.RemoveStudent(student.Id);
        }
            // Fires whether or not the record was deleted, carrying the student as the removed
            // item.
            CollectionChanged?.Invoke(this, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Remove, student));
        }
        
        /// <summary>
        /// Сохранить изменения
        /// </summary>
        public void SaveChanges()
        {
            _userDbService.SaveChanges();
        }

        /// <summary>
        /// Filters the active list by group, so archived and DOPOG students never appear even when
        /// they belong to the group.
        /// </summary>
        public IEnumerable<Student> GetActiveStudentsByGroupId(Guid groupId) => GetActiveStudents().Where(s => s.GroupId == groupId);

        /// <summary>
        /// Alternate spelling that forwards to FindStudentDuplicateByStudent.
        /// </summary>
        public bool FindStudentDublicateByStudent(Student student) => FindStudentDuplicateByStudent(student);

        public void AddStudent(Student student)
        {
            _userDbService.AddStudent(student);
            // Raised only after AddStudent returns, with the student as the added item; an
            // exception from AddStudent skips the event.
            CollectionChanged?.Invoke(this, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Add, student));
        }

        /// <summary>
        /// Subscribers receive Add from AddStudent and Remove from RemoveStudent; no other method
        /// here raises it.
        /// </summary>
        public event EventHandler<System.Collections.Specialized.NotifyCollectionChangedEventArgs> CollectionChanged;
    }
}
