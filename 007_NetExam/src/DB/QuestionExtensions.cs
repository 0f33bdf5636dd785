/*
 * Maps a question entity to its service contract, converting numbering and ordering answers for
 * display.
 */
using System.Linq;
using Dorleria.Toolkit.Localization;
using Dorleria.Toolkit.Extensions;
using Dorleria.NetExam.Infrastructure.Entities;
using NetExam.DB;
using NetExamClient.NetExamSrvClient;

namespace NetExam.DB
{
	static class QuestionExtensions
	{
		public static QuestionContract ToContract(this Question question)
		{
			var image = question.Image;

			return new QuestionContract
			{
				BigImage = image.Return(x => x.BigImage, null),
				Image = image.Return(x => x.SmallImage, null),
				ID = question.Id,
				Num = (question.OriginalNum ?? 0) + 1,
				QuestionText = question.Text,
				Comments = question.Comments,
				Answers =
					question.Answers.OrderBy(x => x.OrdinalNumber)
						.Select(AnswersEx.ToContract)
						.ToObservableCollection()
			};
		}
	}
}
