using System.Windows.Documents;

namespace NetExam.Template
{
	/// <summary>
	/// Интерфейс генератора документа
	/// </summary>
	public interface IDocumentGenerator
	{
		/// <summary>
		/// Добавить в открытый документ
		/// </summary>
		/// <param name="doc"></param>
		void AppendToDocument(FixedDocument doc);
	}
}
