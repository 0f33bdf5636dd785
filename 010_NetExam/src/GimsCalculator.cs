/*
 * Static lookup tables turn an exam setup into test parameters. The pair of ship-type and
 * ship-region counts gives the total question count and the per-category split. A question count
 * gives the timeout, and a category count gives the accepted error count. Callers can chain them:
 * (1, 1) gives 25 questions, and 25 gives 40. The tables are filled once at static initialization,
 * and the methods share no other state.
 */
namespace Dorleria.NetExam {
    using System.Collections.Generic;

    /// <summary>
    /// Provides utility to handle GIMS calculations for tests.
    /// </summary>
    public static class GimsCalculator {
        /// <summary>
        /// Returns null when the pair is not in the table, such as more than 4 types or 3 regions.
        /// (0, 0) gives 0, not null.
        /// </summary>
        public static int? GetQuestionNumberInTest(int shipTypesNumber, int shipRegionsNumber) {
            return CategoriesNumberToQuestionNumberInTestMapping.TryGetValue((shipTypesNumber, shipRegionsNumber),
                                                                out var questionNumberInTest)
                       ? questionNumberInTest
                       : (int?)null;
        }

        /// <summary>
        /// Only the question counts 10, 15, 20, 25, 30 and 35 have a timeout, so the 0 returned for
        /// (0, 0) gives null here.
        /// </summary>
        public static int? GetTimeoutInTest(int questionNumberInTest) {
            return QuestionNumberToTestTimeoutMapping.TryGetValue(questionNumberInTest, out var testTimeoutMin)
                       ? testTimeoutMin
                       : (int?)null;
        }

        /// <summary>
        /// Keys run from 1 to 7, so 0 or anything above 7 gives null.
        /// </summary>
        public static int? GetAcceptedErrorNumberInTest(int categoriesNumber) {
            return CategoriesNumberToAcceptedErrorsMapping.TryGetValue(categoriesNumber,
                                                                       out var acceptedErrorsInTest)
                       ? acceptedErrorsInTest
                       : (int?)null;
        }
        
        public static int? GetQuestionNumberInCategory(int shipTypesNumber, int shipRegionsNumber, bool isShipType) {
            // The TryGetValue result is ignored. An unknown pair leaves the default (0, 0) tuple,
            // so the method returns 0 and never null.
            CategoriesNumberToQuestionInCategoryNumberMapping.TryGetValue(
                (shipTypesNumber, shipRegionsNumber),
                out var questionNumberInCategory);
            // Item1 is the count per ship type and Item2 the count per ship region. For example,
            // (2, 1) with isShipType true gives 10.
            return isShipType ? questionNumberInCategory.Item1 : questionNumberInCategory.Item2;
        }

        /// <summary>
        /// Most pairs cap at 30 questions, and only (4, 3) reaches 35.
        /// </summary>
        private static readonly IDictionary<(int shipTypes, int shipRegions), int>
            CategoriesNumberToQuestionNumberInTestMapping = new Dictionary<(int shipTypes, int shipRegions), int> {
                {(0, 0), 0},
                {(0, 1), 10},
                {(0, 2), 20},
                {(0, 3), 30},
                {(1, 0), 15},
                {(1, 1), 25},
                {(1, 2), 30},
                {(1, 3), 30},
                {(2, 0), 30},
                {(2, 1), 30},
                {(2, 2), 30},
                {(2, 3), 30},
                {(3, 0), 30},
                {(3, 1), 30},
                {(3, 2), 30},
                {(3, 3), 30},
                {(4, 0), 30},
                {(4, 1), 30},
                {(4, 2), 30},
                {(4, 3), 35}
            };

        /// <summary>
        /// Keys 25 and 30 share the same timeout of 40.
        /// </summary>
        private static readonly IDictionary<int, int> QuestionNumberToTestTimeoutMapping = new Dictionary<int, int> {
            {10, 15},
            {15, 20},
            {20, 30},
            {25, 40},
            {30, 40},
            {35, 45}
        };

        /// <summary>
        /// One error is accepted for up to 2 categories, two for 3 to 6, and three for 7.
        /// </summary>
        private static readonly IDictionary<int, int> CategoriesNumberToAcceptedErrorsMapping =
            new Dictionary<int, int> {
                {1, 1},
                {2, 1},
                {3, 2},
                {4, 2},
                {5, 2},
                {6, 2},
                {7, 3}
            };

        /// <summary>
        /// Values are per-category question counts. For (2, 1), 2×10 + 1×10 = 30 matches the total
        /// table entry.
        /// </summary>
        private static readonly IDictionary<(int shipTypes, int shipRegions), (int shipTypesWithTrueAnswers,
            int shipRegionsWithTrueAnswers)> CategoriesNumberToQuestionInCategoryNumberMapping =
            new Dictionary<(int shipTypes, int shipRegions), (int shipTypesWithTrueAnswers, int
                shipRegionsWithTrueAnswers)> {
                {(0, 0), (0, 0)},
                {(0, 1), (0, 10)},
                {(0, 2), (0, 10)},
                {(0, 3), (0, 10)},
                {(1, 0), (15, 0)},
                {(1, 1), (15, 10)},
                {(1, 2), (10, 10)},
                {(1, 3), (7, 7)},
                {(2, 0), (15, 0)},
                {(2, 1), (10, 10)},
                {(2, 2), (7, 7)},
                {(2, 3), (6, 6)},
                {(3, 0), (10, 0)},
                {(3, 1), (7, 7)},
                {(3, 2), (6, 6)},
                {(3, 3), (5, 5)},
                {(4, 0), (7, 0)},
                {(4, 1), (6, 6)},
                {(4, 2), (5, 5)},
                {(4, 3), (5, 5)}
            };
    }
}
