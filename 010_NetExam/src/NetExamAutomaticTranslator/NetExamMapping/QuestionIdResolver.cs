/*
 * AutoMapper value resolver that fills a GimsBlockContract's question-ID list from a TestingBlock,
 * copying each question's QuestionId in list order; Catel's argument check rejects a null block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using Dorleria.NetExam.TestGenerator;
using SharedNetExam;

namespace Dorleria.NetExam
{
    public class QuestionIdResolver : IValueResolver<TestingBlock, GimsBlockContract, List<Guid>>
    {
        public List<Guid> Resolve(TestingBlock questionBlock, GimsBlockContract destination, List<Guid> member, ResolutionContext context)
        {
            Catel.Argument.IsNotNull(() => questionBlock);
            return questionBlock?.QuestionList.Select(s => s.QuestionId).ToList();
        }
    }
}
