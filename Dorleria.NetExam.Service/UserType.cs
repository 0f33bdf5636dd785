namespace Dorleria.NetExam.Service
{
    /// <summary>User kinds as the Instructor entity's comment numbers them ("1 - Администратор": the one whose exams
    /// count, as ExamService counts exams by UserType == 1).</summary>
    public enum UserType { Instructor = 0, Admin = 1, Administrator = Admin }
}
