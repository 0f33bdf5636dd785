using Dorleria.NetExam.Models;
using Dorleria.NetExam.Service;
using SharedNetExam;
using SharedNetExam.WCF;

namespace Dorleria.NetExam.TestGenerator
{
    public class DefaultTestGenerator : ITestGenerator
    {
    }
}
