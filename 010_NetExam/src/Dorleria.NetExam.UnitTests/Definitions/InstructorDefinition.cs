/*
 * Builds test data for one generated instructor: a faked Instructor plus groups and exams that are
 * added to the shared DbEntity collections. The constructor seeds the groups first and links each
 * one to the instructor. It then seeds the exams and, for every exam, asks it to seed exam-student
 * entries for every student across those groups. The seeding methods are lazy iterators, so their
 * additions to DbEntity happen only as the constructor enumerates them.
 */
using Bogus.DataSets;

using static Dorleria.NetExam.DB.Database;
using Dorleria.NetExam.DB.Entities;
using Dorleria.NetExam.Service;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Dorleria.NetExam.UnitTests.Definitions
{
    public class InstructorDefinition
    {
        /// <summary>
        /// Uses a Russian-locale faker; each instructor gets a new Guid, random names and nick, a
        /// male first name as middle name, password "1" and the Instructor user type.
        /// </summary>
        private static readonly Bogus.Faker<Instructor> s_instructorFaker = new Bogus.Faker<Instructor>("ru")
                                                                            .Rules((faker, instructor) =>
                                                                                                {
                                                                                                    instructor.Id = Guid.NewGuid();
                                                                                                    instructor.FirstName = faker.Name.FirstName();
                                                                                                    instructor.LastName = faker.Name.LastName();
                                                                                                    instructor.MidName = faker.Name.FirstName(Name.Gender.Male);
                                                                                                    instructor.Nick = faker.Internet.UserName();
                                                                                                    instructor.Password = "1";
                                                                                                    instructor.UserType = (int)UserType.Instructor;
                                                                                                });

        public InstructorDefinition(InstructorSeederOptions options)
        {
            // Instructor must be set before seeding, because both iterators attach it to group
            // links and exams.
            Instructor = s_instructorFaker.Generate();

            // ToList runs the group iterator once; enumerating it again for each exam would create
            // and link new groups each time.
            List<GroupDefinition> groups = SeedGroups(options.GroupSeederOptions).ToList();

            // With 2 groups of 3 students and 4 exams, SeedExamStudents is called 24 times, once
            // per exam and student pair.
            foreach (ExamDefinition examDefinition in SeedExams(options.ExamSeederOptions).Select(ed => ed))
            {
                foreach (StudentDefinition studentDefinition in groups.SelectMany(g => g.Students))
                    examDefinition.SeedExamStudents(options.ExamStudentSeederOptions, studentDefinition);
            }
        }

        public Instructor Instructor { get; }

        private IEnumerable<GroupDefinition> SeedGroups(GroupSeederOptions options)
        {
            int groupCount = options.GroupCountPerInstructor;
            // With zero groups per instructor, no groups are linked and no exam students are
            // seeded.
            foreach (int i in Enumerable.Range(0, groupCount))
            {
                GroupDefinition groupDefinition = new GroupDefinition(options);

                DbEntity.Groups.Add(groupDefinition.Group);
                DbEntity.InstructorsToGroupsLinks.Add(new InstructorsToGroupsLink { Id= Guid.NewGuid(), Group = groupDefinition.Group, Instructor = Instructor});

                yield return groupDefinition;
            }
        }

        private IEnumerable<ExamDefinition> SeedExams(ExamSeederOptions options)
        {
            int examCount = options.ExamCountPerInstructor;
            int countPerDay = options.ExamCountPerDay;
            Bogus.Faker faker = new Bogus.Faker("ru");
            // Integer division drops the remainder: 10 exams at 3 per day give 3 days and 9 exams,
            // and a countPerDay of 0 throws DivideByZeroException.
            foreach (int i in Enumerable.Range(0, (examCount / countPerDay)))
            {
                // Day i lies i days after now, and each exam time is picked at random between the
                // start and end of that day.
                DateTime date = DateTime.Now.AddDays(i);
                foreach (int j in Enumerable.Range(0, countPerDay))
                {
                    ExamDefinition examDefinition = new ExamDefinition(options, faker.Date.Between(date.StartOfTheDay(), date.EndOfTheDay()));
                    examDefinition.Exam.Instructor = Instructor;
                    DbEntity.Exams.Add(examDefinition.Exam);
                    yield return examDefinition;
                }
            }
        }
    }
}
