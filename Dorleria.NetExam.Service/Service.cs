// Own code (missing in the first commit): the test-type service's interface, and the user kinds StudentService
// and ExamStudentService test by these names.
using System.Collections.Generic;
using static Dorleria.NetExam.Models.TestSettingsBase;

namespace Dorleria.NetExam.Service
{
    public interface ITestTypeService
    {
        IList<TestType> GetTypesList();
    }

    /// <summary>User kinds as the Instructor entity's comment numbers them ("1 - Администратор": the one whose exams
    /// count, as ExamService counts exams by UserType == 1).</summary>
    public enum UserType { Admin = 1 }

    /// <summary>The kind of user whose exam records are only archived with a student, never deleted. No user type of
    /// this version (UserTypesEnum: -1, 0, 1) is of that kind.</summary>
    public enum InstructorType : short { Self = short.MaxValue }
}

namespace Dorleria.NetExam.Service
{
    public static class TimeSpanExtensions
    {
        /// <summary>Rounds to whole seconds (as the older ExamService did for the archive's times).</summary>
        public static System.TimeSpan RoundTimeSpan(this System.TimeSpan t) =>
            new System.TimeSpan((long)System.Math.Round(1.0 * t.Ticks / System.TimeSpan.TicksPerSecond) * System.TimeSpan.TicksPerSecond);

        public static System.TimeSpan? RoundTimeSpan(this System.TimeSpan? t) => (t ?? new System.TimeSpan()).RoundTimeSpan();
    }
}
