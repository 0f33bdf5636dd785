/*
 * Administrator is an alias of Admin with value -1, so the two compare equal. Instructor is 0 and
 * Inspector is 1.
 */
namespace Dorleria.NetExam.Service
{
    public enum UserTypesEnum
    {
        Admin = -1,
        Administrator = Admin,
        Instructor = 0,
        Inspector = 1
    }
}
