namespace Dorleria.NetExam.Service
{
    /// <summary>The kind of user whose exam records are only archived with a student, never deleted. No user type of
    /// this version (UserTypesEnum: -1, 0, 1) is of that kind.</summary>
    public enum InstructorType : short { Self = short.MaxValue }
}
