namespace Dorleria.NetExam.Common
{
    public interface IProductConfiguration
    {
        /// <summary>The number of client workstations the licence allows.</summary>
        int MaxConnections { get; }

        /// <summary>Whether a new user's type (instructor, inspector) can be chosen.</summary>
        bool IsUserTypeSelectable { get; }

        int MaxQuestionCountInTest { get; }
    }
}
