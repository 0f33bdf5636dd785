/*
 * Weltetor settings: licence seats taken from DefaultConfiguration, user type not selectable,
 * twenty questions per test.
 */
namespace Dorleria.NetExam.Common
{
    public class WeltetorProductConfiguration : IProductConfiguration
    {
        public int MaxConnections => DefaultConfiguration.MaxConnections;

        public bool IsUserTypeSelectable => false;

        public int MaxQuestionCountInTest => 20;
    }
}
