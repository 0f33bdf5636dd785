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

        private readonly IDictionary<ETestTypes, Type> _testToGeneratorDictionary =
            new Dictionary<ETestTypes, Type>()
            {
                { ETestTypes.GenerateTest , typeof(GimsTestGenerator) },
                { ETestTypes.GenerateBilet , typeof(GimsThemeGenerator) },
                { ETestTypes.GenerateValidation , typeof(GimsTicketGenerator) },
                { ETestTypes.GenerateTestTicket , typeof(GimsTicketGenerator) }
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
