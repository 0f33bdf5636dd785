using NetExam.DataAccess.DB.Entities;
using System.Windows;

namespace NetExam.Template
{
	/// <summary>
	/// Генератор карточек протокола испытаний
	/// </summary>
	public interface IDocumentExamProtocolCard
	{
		/// <summary>
		/// Сгенерировать карточку протокола испытаний
		/// </summary>
		/// <param name="curStudent"> Текущий слушатель </param>
		/// <param name="width"> Ширина одной карточки </param>
		/// <param name="height"> Высота одной карточки </param>
		/// <returns> Карточка протокола испытаний </returns>
		FrameworkElement GenerateExamCard(Student curStudent, double width, double height);
	}
}
