using System;
using System.Collections.Generic;
using RalveVex.SharedDTO;

namespace Dorleria.NetExam.Service
{
	/// <summary>
	///     Сервис каталогизации базы данных
	/// </summary>
	public class DbCatalogizerService
	{
		/// <summary>
		///     Микросервис бд гимс
		/// </summary>
		private readonly IOfficialDbService _gimsDbService;

		/// <summary>
		///     Создает сервис каталогизации базы данных
		/// </summary>
		public DbCatalogizerService(IOfficialDbService gimsDbService)
		{
			_gimsDbService = gimsDbService;
		}

		/// <summary>
		///     Получение коллекции групп по списку идентификаторов
		/// </summary>
		/// <param name="ids">Идентификаторы групп</param>
		/// <returns>Группы</returns>
		public IEnumerable<Group> GetGroupsByIdList(List<Guid> ids)
		{
			return _gimsDbService.GetGroupsByIdList(ids);
		}

        /// <summary>
        /// Получение группы по имени
        /// </summary>
        /// <param name="name">Имя группы</param>
        /// <returns>Группа</returns>
        public Group GetGroupByName(string name)
        {
            return _gimsDbService.GetGroupByName(name);
        }

        /// <summary>
        ///     Получение устаревших групп
        /// </summary>
        /// <returns>Устаревшие группы</returns>
        public IEnumerable<Group> GetOutdatedGroups()
		{
			return _gimsDbService.GetOutdatedGroups();
		}

		/// <summary>
		///     Получение коллекции терминальных групп по списку идентификаторов
		/// </summary>
		/// <param name="ids">Идентификаторы терминальных групп</param>
		/// <returns>Терминальные группы</returns>
		public IEnumerable<LeafGroup> GetLeafGroupByIds(List<Guid> ids)
		{
			return _gimsDbService.GetLeafGroupByIds(ids);
		}
	}
}
