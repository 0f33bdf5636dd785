/*
 * Holds an instructor with a Nick and Password, last, first and middle names, job title, status
 * and workplace, an integer UserType and a SavePassword flag; it has no navigation properties.
 */
using System;
using Dorleria.NetExam.Infrastructure.Common;

namespace Dorleria.NetExam.Infrastructure.Entities
{
    public class Instructor : IEntity, IEntity<Guid>
    {
        public Guid Id { get; set; }
        public string Nick { get; set; }
        public string Password { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string MidName { get; set; }
        public bool SavePassword { get; set; }
        public int UserType { get; set; }
        public string JobTitle { get; set; }
        public string JobStatus { get; set; }
        public string WorkPlace { get; set; }
    }
}
