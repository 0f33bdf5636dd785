/*
 * Two enums whose members carry explicit integer values, 0 to 2 and 0 to 3.
 */
namespace Dorleria.NetExam.Controls.Tests
{
    public enum LessonControlType
    {
        Inspector = 0,
        Instructor = 1,
        Single = 2
    }

    public enum e_test_types
    {
        t_methods = 0,
        t_themes = 1,
        t_custom = 2,
        t_inner_exam = 3
    }
}
