/*
 * Holds the options for a test run as plain settable properties with no logic, including the
 * chosen test type as a display name paired with an ETestTypes value.
 */
namespace Dorleria.NetExam.Models
{
    using System;
    using SharedNetExam;
    using SharedNetExam.Legacy;

    public class TestSettingsBase
    {
        public TestType SelectedTestingType { get; set; }

        /// <summary>
        /// Null leaves the timeout unset; nothing here checks its range or ties it to other flags.
        /// </summary>
        public int? TestTimeout { get; set; }

        public bool IsQueryForNewTest { get; set; }

        public ETestProcedures TestProcedure { get; set; }

        public bool IsShowResults { get; set; }

        public bool IsIgnoreErrors { get; set; }

        public int? AcceptedErrors { get; set; }

        public bool IsShuffleQuestions { get; set; }

        public class TestType
        {
            public string Name { get; set; }

            public ETestTypes Type { get; set; }
        }
    }
}
