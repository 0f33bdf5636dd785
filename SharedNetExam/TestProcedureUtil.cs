/*
 * Provides two lookup tables between test kinds and test procedures. The first takes a test kind
 * and a flag and gives a procedure, and the second goes back from each procedure to its kind.
 */
using System;
using System.Collections.Generic;

namespace SharedNetExam.Legacy
{
    /// <summary>The test procedure of a test kind (with the current methodic or without manual check) and back.</summary>
    public static class TestProcedureUtil
    {
        /// <summary>
        /// ETestTypes names are aliases, so ThemeBloks is Themes, CustomTest is Custom and
        /// FirstLessone is InnerExam, and the eight keys cover the four distinct kinds with both
        /// flag values. Tuple keys compare by value, so a lookup with
        /// Tuple.Create(ETestTypes.Ticket, false) finds TestByTicketsWithoutManualCheck. ThemeBloks
        /// gives TopicTest for either flag.
        /// </summary>
        public static readonly IDictionary<Tuple<ETestTypes, bool>, ETestProcedures> TestTypeAndMethodicToTestProcedureDictionary =
            new Dictionary<Tuple<ETestTypes, bool>, ETestProcedures>
            {
                { Tuple.Create(ETestTypes.ThemeBloks, true), ETestProcedures.TopicTest },
                { Tuple.Create(ETestTypes.ThemeBloks, false), ETestProcedures.TopicTest },
                { Tuple.Create(ETestTypes.CustomTest, true), ETestProcedures.TestByUserTests },
                { Tuple.Create(ETestTypes.CustomTest, false), ETestProcedures.UserSelectedThemeTicketQuestions },
                { Tuple.Create(ETestTypes.Ticket, true), ETestProcedures.TestByTickets },
                { Tuple.Create(ETestTypes.Ticket, false), ETestProcedures.TestByTicketsWithoutManualCheck },
                { Tuple.Create(ETestTypes.FirstLessone, true), ETestProcedures.InnerExamByTestSet },
                { Tuple.Create(ETestTypes.FirstLessone, false), ETestProcedures.InnerExamByTestSetWithoutManualCheck }
            };

        /// <summary>
        /// All eleven ETestProcedures values appear as keys, so each defined procedure maps to a
        /// kind; Training and Exam go to Ticket, while InternalTest and Method go to InnerExam. The
        /// round trip is not one-to-one: TestByUserTests and UserSelectedThemeTicketQuestions both
        /// give Custom.
        /// </summary>
        public static readonly IDictionary<ETestProcedures, ETestTypes> TestProcedureToTestTypeDictionary =
            new Dictionary<ETestProcedures, ETestTypes>
            {
                { ETestProcedures.Training, ETestTypes.Ticket },
                { ETestProcedures.InternalTest, ETestTypes.FirstLessone },
                { ETestProcedures.Method, ETestTypes.FirstLessone },
                { ETestProcedures.Exam, ETestTypes.Ticket },
                { ETestProcedures.TopicTest, ETestTypes.ThemeBloks },
                { ETestProcedures.TestByUserTests, ETestTypes.CustomTest },
                { ETestProcedures.UserSelectedThemeTicketQuestions, ETestTypes.CustomTest },
                { ETestProcedures.TestByTickets, ETestTypes.Ticket },
                { ETestProcedures.TestByTicketsWithoutManualCheck, ETestTypes.Ticket },
                { ETestProcedures.InnerExamByTestSet, ETestTypes.FirstLessone },
                { ETestProcedures.InnerExamByTestSetWithoutManualCheck, ETestTypes.FirstLessone }
            };
    }
}
