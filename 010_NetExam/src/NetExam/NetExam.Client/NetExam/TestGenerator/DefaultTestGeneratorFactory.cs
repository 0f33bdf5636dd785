/*
 * Chooses the test generator for the non-GIMS client from the selected testing type. Custom tests
 * and theme blocks have their own generators, and every other type falls back to the generator
 * that picks a random official ticket.
 */
using System;
using System.Collections.Generic;
using Catel.IoC;
using Dorleria.NetExam.Models;
using Dorleria.NetExam.Service;
using SharedNetExam;
using SharedNetExam.WCF;

namespace Dorleria.NetExam.TestGenerator
{
    public class DefaultTestGeneratorFactory : ITestGeneratorFactory
    {
        private readonly IDictionary<ETestTypes, Type> _testToGeneratorDictionary =
            new Dictionary<ETestTypes, Type>()
            {
                { ETestTypes.CustomTest , typeof(DefaultTestGenerator) },
                { ETestTypes.ThemeBloks , typeof(DefaultThemeGenerator) }
            };

        public ITestGenerator GetGenerator(TestSettingsBase testSettings)
        {
            // TypeFactory fills constructor parameters from the Catel service locator;
            // SelectedTestingType must not be null.
            if (_testToGeneratorDictionary.TryGetValue(testSettings.SelectedTestingType.Type, out var generator))
                return (ITestGenerator)TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion(generator);
            return TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion<DefaultTicketGenerator>();
        }
    }
}
