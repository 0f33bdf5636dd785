using Catel.IoC;
using Dorleria.NetExam.Models;
using Dorleria.NetExam.Service;
using SharedNetExam.WCF;

namespace Dorleria.NetExam.TestGenerator
{
    public class DefaultTestGeneratorFactory : ITestGeneratorFactory
    {
        public ITestGenerator GetGenerator(TestSettingsBase testSettings)
        {
            return TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion<DefaultTicketGenerator>();
        }
    }
}
