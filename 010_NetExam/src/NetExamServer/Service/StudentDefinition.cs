/*
 * Generates fake students for seeding: a static Bogus Faker with Russian-locale rules is built
 * once, and each instance draws one Student from it into its read-only Student property.
 */
using System;
using Bogus;
using Dorleria.NetExam.DB.Entities;


namespace Dorleria.NetExam.Service
{
    public class StudentDefinition
    {
        private static readonly Faker<Student> s_studentFaker;
        public Student Student { get; }

        static StudentDefinition()
        {
            s_studentFaker = new Faker<Student>("ru")
                .Rules((faker, student) =>
                {
                    student.Id = Guid.NewGuid();

                    student.FirstName = faker.Name.FirstName();
                    student.LastName = faker.Name.LastName();
                    // MidName is drawn from the male first-name list, independently of the
                    // generated first and last names.
                    student.MidName = faker.Name.FirstName(Bogus.DataSets.Name.Gender.Male);

                    student.Birthday = faker.Person.DateOfBirth;

                    student.CategoryType = (int)TicketCategories.B;
                });
        }

        public StudentDefinition(StudentSeederOptions options)
        {
            Student = s_studentFaker.Generate();
        }
    }
}
