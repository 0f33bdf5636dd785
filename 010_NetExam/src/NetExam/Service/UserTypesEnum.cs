namespace Dorleria.NetExam.Service
{
    public enum UserTypesEnum
    {
        Admin = -1,
        Instructor = 0,
        Inspector = 1
    }
}
