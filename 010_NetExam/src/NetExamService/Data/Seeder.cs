/*
 * Resets the exam database and fills it with generated data. Seed removes every instructor, group,
 * student, exam and student-exam link and saves, then adds the number of instructors set in the
 * options and saves again. The option classes nest so that one SeederOptions carries every count,
 * each defaulting to a small value. All work goes through the static Database.DbEntity context,
 * with automatic change detection turned off for the bulk adds and removals.
 */
using Dorleria.NetExam.DB;
using Dorleria.NetExam.DB.Entities;
using Dorleria.NetExam.UnitTests.Definitions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dorleria.NetExam.Service
{
    public class SeederOptions
    {
        /// <summary>
        /// Root of the option tree; the defaults give one instructor along with its group, exam and
        /// student-exam settings.
        /// </summary>
        public InstructorSeederOptions InstructorSeederOptions { get; set; } = new InstructorSeederOptions();
    }

    public class GroupSeederOptions
    {
        public int GroupCountPerInstructor { get; set; } = 1;
        public StudentSeederOptions StudentSeederOptions { get; set; } = new StudentSeederOptions();
    }

    public class ExamSeederOptions
    {
        public int ExamCountPerInstructor { get; set; } = 2;
        public int ExamCountPerDay { get; set; } = 1;
    }

    public class StudentSeederOptions
    {
        public int StudentCountPerGroup { get; set; } = 2;
    }

    public class ExamStudentSeederOptions
    {
        public int StudentTestCountPerExam { get; set; } = 2;
    }

    public class InstructorSeederOptions
    {
        public int InstructorCount { get; set; } = 1;
        public GroupSeederOptions GroupSeederOptions { get; set; } = new GroupSeederOptions();
        public ExamSeederOptions ExamSeederOptions { get; set; } = new ExamSeederOptions();
        public ExamStudentSeederOptions ExamStudentSeederOptions { get; set; } = new ExamStudentSeederOptions();
    }

    public class DataSeeder : IDataSeeder
    {
        private Database m_database;

        public void Seed(SeederOptions options)
        {
            m_database = new Database();
            // Turning off change detection avoids a scan of tracked entities on each Add and
            // Remove; it is turned back on only after both saves succeed.
            Database.DbEntity.AutoDetectChangesEnabled = false;
            try
            {
                RemoveAllInstructors();
                RemoveAllGroups();
                RemoveAllStudents();
                RemoveAllExams();
                // Removals are committed in their own save before any new instructor is added.
                SaveChanges();

                SeedInstructors(options.InstructorSeederOptions);

                SaveChanges();
            }
            catch (Exception exception)
            {
                // Failures are written to the console and then rethrown unchanged.
                Console.WriteLine(exception);
                throw;
            }

            Database.DbEntity.AutoDetectChangesEnabled = true;
        }

        private void SeedInstructors(InstructorSeederOptions options)
        {
            var count = options.InstructorCount;
            // The index is discarded, since Range only sets the repeat count; a count of zero adds
            // nothing.
            foreach (int _ in Enumerable.Range(0, count))
            {
                // Each definition gets the whole instructor options, so the nested group, exam and
                // student counts reach it.
                var instructorDefinition = new InstructorDefinition(options);
                Database.DbEntity.Instructors.Add(instructorDefinition.Instructor);
            }
        }

        private static void RemoveAllGroups()
        {
            // ToList copies the set first, so removing entities does not alter the sequence being
            // enumerated.
            foreach (var group in Database.DbEntity.Groups.ToList())
            {
                Database.DbEntity.Groups.Remove(group);
            }
        }

        private static void RemoveAllStudents()
        {
            foreach (var student in Database.DbEntity.Students.ToList())
            {
                Database.DbEntity.Students.Remove(student);
            }
        }

        private static void RemoveAllExams()
        {
            foreach (var exam in Database.DbEntity.Exams.ToList())
            {
                Database.DbEntity.Exams.Remove(exam);
            }
            // Student-to-exam links are removed together with the exams.
            foreach (var se in Database.DbEntity.StudentToExams.ToList())
            {
                Database.DbEntity.StudentToExams.Remove(se);
            }
        }

        private void RemoveAllInstructors()
        {
            foreach (var instructor in Database.DbEntity.Instructors.ToList())
            {
                Database.DbEntity.Instructors.Remove(instructor);
            }
        }

        public void SaveChanges()
        {
            try
            {
                Database.DbEntity.SaveChanges();
            }
            catch (Exception)
            {
                // A bare throw rethrows the exception, keeping its original stack trace.
                throw;
            }
        }
    }
}
