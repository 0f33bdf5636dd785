/*
 * Fills a question view model's contract with random FakeO text and numbers plus a new Guid, so
 * each construction gives different preview data.
 */
using System;

using FakeO;

using SharedNetExam.WCF;

namespace Dorleria.NetExam.ViewModels
{
    public class DesignTimeQuestionViewModel : QuestionViewModel
    {
        public DesignTimeQuestionViewModel()
        {
            QuestionContract = new QuestionContract
            {
                Num = FakeO.Number.Next(50),
                Comments = FakeO.String.Random(100),
                IsViewNow = FakeO.Number.Next(10) > 5,
                ID = Guid.NewGuid(),
                QuestionText = FakeO.String.Random(50),
                QuestionNum = FakeO.Number.Next(50),
            };
        }
    }
}
