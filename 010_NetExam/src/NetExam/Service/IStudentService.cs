/*
 * Declares student queries, duplicate checks, and add, remove, archive, reload and SaveChanges
 * operations. It also declares a CollectionChanged event whose NotifyCollectionChangedEventArgs
 * report add, remove, replace, move or reset actions.
 */
namespace Dorleria.NetExam.Service
{
    using Dorleria.NetExam.DB.Entities;
    using System;
    using System.Collections.Generic;

    public interface IStudentService
    {
        bool FindStudentDuplicate(Student student);

        bool FindStudentDuplicateByStudent(Student student);

        IEnumerable<Student> GetActiveStudents();

        IEnumerable<string> GetDocumentOrganizations();

        bool HaveStudent(Guid studentId);

        void ReloadEntity(Student student);

        void RemoveStudent(Student student);

        void ArchiveStudent(Student student);

        void SaveChanges();

        IEnumerable<Student> GetActiveStudentsByGroupId(Guid groupId);

        /// <summary>
        /// This is a distinct member from FindStudentDuplicateByStudent above, with the same
        /// signature, so callers must use the exact name.
        /// </summary>
        bool FindStudentDublicateByStudent(Student student);

        void AddStudent(Student student);

        event EventHandler<System.Collections.Specialized.NotifyCollectionChangedEventArgs> CollectionChanged;
    }
}
