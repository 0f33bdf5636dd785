/*
 * Holds a student of a group, with an integer Code and CategoryType, an optional birthday and
 * document fields, a card number, job place and archive flag, and the exam records in
 * ExamStudents.
 */
using System;
using System.Collections.Generic;
using Dorleria.NetExam.Infrastructure.Common;

namespace Dorleria.NetExam.Infrastructure.Entities
{
    public class Student : IEntity, IEntity<Guid>
    {
        public Student()
        {
            // ExamStudents starts as an empty list, so records can be added to a new student
            // without a null check.
            ExamStudents = new List<ExamStudent>();
        }

        public Guid Id { get; set; }
        public string Name { get; set; }
        public Guid GroupId { get; set; }
        public int Code { get; set; }
        public DateTime? Birthday { get; set; }
        public string DocSerial { get; set; }
        public string DocNumber { get; set; }
        public DateTime? DocDt { get; set; }
        public string DocOrg { get; set; }
        public int CategoryType { get; set; }
        public string CardNumber { get; set; }
        public bool IsArchive { get; set; }
        public string JobPlace { get; set; }

        public virtual ICollection<ExamStudent> ExamStudents { get; set; }
    }
}
