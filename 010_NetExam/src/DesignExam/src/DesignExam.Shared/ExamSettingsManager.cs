/*
 * Maps database test types to the predefined exam settings and serves lookups by test type id. The
 * constructor queries the database once. Each available setting goes to the first test type whose
 * Name equals the setting's Description and which is linked to a ticket category named as its
 * CategoryName. Unmatched settings are dropped, and a later setting matching the same test type
 * replaces the earlier one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorleria.NetExam.Common;
using Dorleria.NetExam.DB;

namespace Dorleria.NetExam.Settings
{
    internal class ExamSettingsManager : IExamSettingsManager
    {
        private readonly Dictionary<Guid, ExamSettings> _testTypesSettings;

        public ExamSettingsManager()
        {
            _testTypesSettings = new Dictionary<Guid, ExamSettings>();
            foreach (var settings in ExamSettingsManagerProtected.AvailableSettings) {

                var testType = Database.Entity.TestTypes.FirstOrDefault(
                    dbItem => dbItem.Name == settings.Description
                        && dbItem.TestTypesToTicketCategoriesLinks.Any(
                            val => val.TicketCategory.Name == settings.CategoryName));

                if (testType != null)
                {
                    _testTypesSettings[testType.Id] = settings;
                }
            }
        }

        public ExamSettings GetSettingsByTestTypeId(Guid testTypeId)
        {
            if (!_testTypesSettings.ContainsKey(testTypeId))
            {
                // Ids with no matching setting at construction give null rather than an exception.
                return null;
            }

            return _testTypesSettings[testTypeId];
        }

        public int MinutesPerQuestion
        {
            get { return 2; }
        }
    }
}
