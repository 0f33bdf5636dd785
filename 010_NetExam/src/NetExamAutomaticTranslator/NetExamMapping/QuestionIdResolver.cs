using System.Linq;
using AutoMapper;
using Dorleria.NetExam.TestGenerator;

namespace Dorleria.NetExam
{
    public class QuestionIdResolver : IValueResolver
    {
        public ResolutionResult Resolve(ResolutionResult source)
        {
            var questionBlock = source.Value as TestingBlock;
            Catel.Argument.IsNotNull(() => questionBlock);
            return source.New(questionBlock?.QuestionList.Select(s => s.QuestionId));
        }
    }
}
