using System;
using System.Collections.Generic;
using RalveVex.SharedDTO;

namespace Dorleria.NetExam.Service
{
	/// <summary>
	///     Сервис операций по работе с вопросами.
	/// </summary>
	public class DbQuestionService
	{
		/// <summary>
		///     Микросервис бд гимс
		/// </summary>
		private readonly IOfficialDbService _dbService;

		/// <summary>
		///     Создает сервис операций по работе с вопросами.
		/// </summary>
		public DbQuestionService(IOfficialDbService dbService)
		{
			_dbService = dbService;
		}

		/// <summary>
		///     Получение вопроса по идентификатору (стабильному)
		/// </summary>
		/// <param name="id">Идентификатор стабильный вопроса</param>
		/// <returns>Вопрос</returns>
		public Question GetQuestionById(Guid id)
		{
			return _dbService.GetQuestionDBById(id);
		}

		/// <summary>
		///     Получение вопросов по идентификаторам (стабильным)
		/// </summary>
		/// <param name="ids">Идентификаторы стабильные вопросы</param>
		/// <returns>Вопросы</returns>
		public IEnumerable<Question> GetQuestionsByIdList(IEnumerable<Guid> ids)
		{
			return _dbService.GetQuestionsDBByIds(ids);
		}
	}
}
