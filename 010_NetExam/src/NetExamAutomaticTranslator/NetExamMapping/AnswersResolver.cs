/*
 * Turns a question's answer strings into numbered answer contracts for AutoMapper, flagging the
 * one whose one-based position equals the question's correct-answer number.
 */
using System.Collections.ObjectModel;
using System.Linq;
using AutoMapper;
using RalveVex.SharedDTO;
using SharedNetExam.WCF;

namespace Dorleria.NetExam
{
    public class AnswersResolver : IValueResolver<Question, QuestionContract, ObservableCollection<AnswerContract>>
    {
        public ObservableCollection<AnswerContract> Resolve(Question question, QuestionContract destination, ObservableCollection<AnswerContract> member, ResolutionContext context)
        {
            Catel.Argument.IsNotNull(() => question);
            if (question == null) return null;
            var questionAnswers = question.Answers.ToList();
            // Numbering is one-based: with answers "a", "b", "c" and CorrectAnswer 2, "b" gets Num
            // 2 and IsCorrect true; a CorrectAnswer outside 1..count marks no answer correct.
            var answers = questionAnswers.Select((a, i) => new AnswerContract
            {
                AnswerText = a,
                IsCorrect = question.CorrectAnswer == i + 1,
                QuestionID = question.StableId,
                Num = i + 1
            });

            return new ObservableCollection<AnswerContract>(answers);
        }
    }
}
