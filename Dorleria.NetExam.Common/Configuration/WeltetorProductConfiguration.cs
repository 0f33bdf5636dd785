// Own code (missing in the first commit): the GIMS product (server version Weltetor): users are instructors only.
namespace Dorleria.NetExam.Common
{
    public class WeltetorProductConfiguration : IProductConfiguration
    {
        public int MaxConnections => DefaultConfiguration.MaxConnections;

        public bool IsUserTypeSelectable => false;

        public int MaxQuestionCountInTest => 20;
    }
}
