namespace NetExam.Forms
{
	/// <summary>
	/// Режим билетов и вопросов
	/// </summary>
	public enum TicketQuestionsFormMode
	{
		/// <summary>
		/// Билет
		/// </summary>
		Tickets,

		/// <summary>
		/// Вопросы
		/// </summary>
		Questions
	}
}
