/*
 * Maps the selected testing type to a GIMS generator class and creates it through Catel's
 * TypeFactory. TypeFactory supplies constructor parameters, such as the catalogizer, from the
 * service locator.
 */
using Catel.IoC;
using DB.Data;
using Dorleria.NetExam.Models;
using Dorleria.NetExam.Service;
using SharedNetExam;
using SharedNetExam.WCF;
using System;
using System.Collections.Generic;

namespace Dorleria.NetExam.TestGenerator
{
    public class GimsTestGeneratorFactory : ITestGeneratorFactory
    {
        private readonly IGimsCatalogizer _gimsCatalogizer;

        /// <summary>
        /// FirstLessone and Ticket share GimsTicketGenerator. There is no fallback, so a type
        /// missing from this map makes the indexer throw KeyNotFoundException.
        /// </summary>
        private readonly IDictionary<ETestTypes, Type> _testToGeneratorDictionary =
            new Dictionary<ETestTypes, Type>()
            {
                { ETestTypes.CustomTest , typeof(GimsTestGenerator) },
                { ETestTypes.ThemeBloks , typeof(GimsThemeGenerator) },
                { ETestTypes.FirstLessone , typeof(GimsTicketGenerator) },
                { ETestTypes.Ticket , typeof(GimsTicketGenerator) }
            };

        public GimsTestGeneratorFactory(IGimsCatalogizer gimsCatalogizer)
        {
            _gimsCatalogizer = gimsCatalogizer;
        }

        public ITestGenerator GetGenerator(TestSettingsBase testSettings)
        {
            return TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion(
                _testToGeneratorDictionary[testSettings.SelectedTestingType.Type]) as ITestGenerator;
        }
    }

    
}
