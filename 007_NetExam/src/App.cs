/*
 * Extension methods that turn answer, question and ticket entities into contracts and lesson
 * items. Converting a question resolves an image service at call time. It picks the user image and
 * falls back to an official image looked up by the ticket's test type. Its answers are converted
 * in OrdinalNumber order.
 */
using System.Linq;
using Common.NetExam;
using Dorleria.NetExam.Infrastructure.Common;
using Dorleria.NetExam.Infrastructure.Entities;
using Dorleria.NetExam.Infrastructure.Services;
using Dorleria.Toolkit.Extensions;
using Microsoft.Practices.Unity;
using NetExam.Forms;
using NetExamClient.NetExamSrvClient;
using SharedNetExam;

namespace NetExam.DB
{
	public static class AnswersEx
	{
		/// <summary>
		/// Only Id, IsCorrect, OrdinalNumber and Text are copied into the new Answer; every other
		/// member, QuestionId included, keeps its default.
		/// </summary>
		public static Answer GetCopyNoBelonged(this Answer source) {
			return new Answer {
				Id = source.Id,
				IsCorrect = source.IsCorrect,
				OrdinalNumber = source.OrdinalNumber,
				Text = source.Text,
			};
		}

		#region Contracts
		public static AnswerContract ToContract(this Answer answer)
		{
			return new AnswerContract()
			{
				AnswerText = answer.Text,
				Num = answer.OrdinalNumber,
				IsCorrect = answer.IsCorrect,
				QuestionID = answer.QuestionId
			};
		}

		/// <summary>
		/// The shadow answer's ExamQuestionId fills QuestionID, where the plain Answer overload
		/// uses QuestionId.
		/// </summary>
		public static AnswerContract ToContract(this ShadowAnswer answer)
		{
			return new AnswerContract()
			{
				AnswerText = answer.Text,
				Num = answer.OrdinalNumber,
				IsCorrect = answer.IsCorrect,
				QuestionID = answer.ExamQuestionId

			};
		}

		public static QuestionContract ToContract(this ExamQuestion question)
		{
			// Num adds one to OriginalNum and treats null as 0: OriginalNum 4 gives 5, and null
			// gives 1.
			var questionContract = new QuestionContract
			{
				ID = question.Id,
				QuestionText = question.Text,
				Comments = question.Comments,
				Num = (question.OriginalNum ?? 0) + 1
			};

			
			var service = ObjectFactory.Resolve<IImagesService>();
			
			if (question.ImageId != null)
			{
				// The official lookup runs only when GetUserImageOrDefault returns null, and it
				// reads question.Ticket, so the ticket must be reachable here.
				var image = service.GetUserImageOrDefault(question.ImageId) ?? service.GetOfficialImageByTestTypeId(question.Ticket.TestTypeId, question.ImageId);
				if (image != null)
				{
					questionContract.Image = image.SmallImage;
					questionContract.BigImage = image.BigImage;
				}
			}
			questionContract.Answers =
				question.ShadowAnswers.OrderBy(x => x.OrdinalNumber).Select(x => x.ToContract()).ToObservableCollection();
			return questionContract;
		}
		#endregion

		public static ILessonItem ToLessonItem(this Ticket ticket)
		{
			return new TicketLessonItem(ticket);
		}

		public static ILessonSubItem ToLessonSubItem(this Question question)
		{
			return new QuestionLessonItem(question);
		}

		public static bool IsReexamination(this Exam exam, Student student)
		{
			return ObjectFactory.Resolve<IExamService>().IsReexamination(exam, student);
		}
	}
}
