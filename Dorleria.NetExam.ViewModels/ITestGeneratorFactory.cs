using Dorleria.NetExam.Models;

namespace Dorleria.NetExam.TestGenerator
{
    /// <summary>The generator for the kind of test chosen in the settings.</summary>
    public interface ITestGeneratorFactory
    {
        /// <summary>
        /// Returns the generator that matches the kind of test chosen in these settings.
        /// </summary>
        ITestGenerator GetGenerator(TestSettingsBase testSettings);
    }
}
