using Dorleria.NetExam.Forms;
using Dorleria.NetExam.ViewModels;

namespace Dorleria.NetExam.Service
{
	/// <summary>
	///     Сервис предпросмотра отображения вопроса
	/// </summary>
	/// <inheritdoc cref="IPreviewQuestionService" />
	public class PreviewQuestionService : IPreviewQuestionService
	{
		/// <summary>
		///     Показать окно предпросмотра вопроса
		/// </summary>
		/// <param name="question">
		///     Вопрос
		/// </param>
		public void Show(QuestionViewModel question)
		{
			PreviewQuestion.PreviewQuestionShow(question);
		}
	}
}
