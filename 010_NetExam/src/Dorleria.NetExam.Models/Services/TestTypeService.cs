/*
 * Builds four test types once at construction, each pairing a localized name with an ETestTypes
 * value, and hands that list out on request.
 */
using System.Collections.Generic;
using static Dorleria.NetExam.Models.TestSettingsBase;
using Dorleria.Toolkit.Localization;
using SharedNetExam;

namespace Dorleria.NetExam.Service
{
    public class TestTypeService : ITestTypeService
    {
        private readonly List<TestType> _typesList;

        public TestTypeService(ILocalizationService localizationService)
        {
            // Names are looked up only here, so later localization changes don't reach them;
            // callers get this order.
            _typesList = new List<TestType>
                         {
                             new TestType {Name = localizationService.GetValueOrDefault("LessonSettings.ThemesTest",      "Тесты по темам"   ), Type = ETestTypes.ThemeBloks     },
                             new TestType {Name = localizationService.GetValueOrDefault("LessonSettings.CustomTest",      "Мои тесты"        ), Type = ETestTypes.CustomTest     },
                             new TestType {Name = localizationService.GetValueOrDefault("LessonSettings.TicketTest",      "По билетам"       ), Type = ETestTypes.Ticket         },
                             new TestType {Name = localizationService.GetValueOrDefault("LessonSettings.InnerExamTest", "Внутренний зачёт"), Type = ETestTypes.FirstLessone }
                         };
        }

        public IList<TestType> GetTypesList()
        {
            // Returns the stored list itself, so any caller that edits it changes what every later
            // call sees.
            return _typesList;
        }
    }
}
