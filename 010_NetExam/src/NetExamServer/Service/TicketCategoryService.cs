/*
 * Resolves ticket categories and tickets from two stores: an official database service and a user
 * database service. GetTicketCategoryIndex maps a student's license category to a ticket category
 * ordinal of 1, 2 or 3, and that ordinal selects the ticket category row. Lookups by ticket Id try
 * the official store first and fall back to the user store, while GetTickets concatenates both.
 * Display names for a student category are read through a fresh database context and kept in a
 * static cache shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorleria.NetExam.DB;
using Dorleria.NetExam.DB.Entities;
using Dorleria.NetExam.Common;
using Dorleria.NetExam.Settings;
using Dorleria.Toolkit.Extensions;
using Dorleria.Toolkit.Localization;
using NLog;

namespace Dorleria.NetExam.Service
{
    /// <summary>
    /// Сервис для работы с категориями билетов
    /// </summary>
    public class TicketCategoryService : ITicketCategoryService
    {
        private static readonly ILogger s_logger = LogManager.GetCurrentClassLogger();

        #region Constants

        /// <summary>
        /// ID категории "AB"
        /// </summary>
        public static readonly Guid CATEGORY_AB = Guid.Parse("0553673d-debb-431d-84e1-4935140781f3");

        /// <summary>
        /// ID категории "CD"
        /// </summary>
        public static readonly Guid CATEGORY_CD = Guid.Parse("dd16c4da-c4c8-4a85-942a-d89f6870c2cd");

        #endregion

        private readonly IOfficialDbService _officialDbService;

        private readonly IUserDbService _userDbService;

        /// <summary>
        /// Because the cache is static, entries outlive any single service instance, and a category
        /// resolved once is not read from the database again by this class.
        /// </summary>
        private static readonly Dictionary<int, LocalizableString> _ticketCategoryCache =
            new Dictionary<int, LocalizableString>();

        public TicketCategoryService(IUserDbService userDbService, IOfficialDbService officialDbService)
        {
            _userDbService = userDbService;
            _officialDbService = officialDbService;
        }

        #region Public Methods

        /// <summary>
        /// Добавить билет
        /// </summary>
        /// <param name="ticket">билет</param>
        public void AddTicket(Ticket ticket)
        {
            _userDbService.AddTicket(ticket);
        }

        /// <summary>
        /// Получить категории билетов
        /// </summary>
        /// <returns>категории билетов</returns>
        public IEnumerable<TicketCategory> GetTicketCategories()
        {
            // Only categories whose Name appears in the configured available list are returned;
            // other stored categories are hidden.
            return _userDbService.SelectTicketCategories()
                .Where(w => DefaultConfiguration.GetAvailableCategories().Contains(w.Name)).Wrap();
        }

        /// <summary>
        /// Получить категорию билета по id.
        /// </summary>
        /// <param name="categoryId">ID категории билета</param>
        public TicketCategory GetTicketCategoryById(Guid categoryId)
        {
            var ticketCategory = _userDbService.SelectTicketCategories().FirstOrDefault(tc => tc.Id == categoryId);

            return ticketCategory;
        }

        /// <summary>
        /// Получить категорию билета по ordinalNum.
        /// </summary>
        /// <param name="ticketCategoryNum">OrdinalNum категории билета(1 - А, В; 2 - С, Д; 3 - ДОПОГ)</param>
        public TicketCategory GetTicketCategoryByIndex(int ticketCategoryNum, INetExamDbContext context = null)
        {
            // Single throws when no category, or more than one, has the ordinal. The optional
            // context is passed straight to the user database query and is null when omitted.
            return _userDbService.SelectTicketCategories(context).Single(s => s.OrdinalNum == ticketCategoryNum);
        }

        /// <summary>
        /// Получить id категории билетов для категории обучаемого
        /// </summary>
        public Guid? GetTicketCategoryGuidByStudentCategory(Student student)
        {
            if (student == null)
            {
                return null;
            }

            // The stored int is cast to the enum, and a value with no case in
            // GetTicketCategoryIndex yields -1 and a null result. For example, CategoryType equal
            // to TicketCategories.B maps to ordinal 1, and the Id of the single category with
            // OrdinalNum 1 is returned.
            var ticketCategoryOrdNum = GetTicketCategoryIndex((TicketCategories) student.CategoryType);
            if (ticketCategoryOrdNum == -1)
            {
                return null;
            }

            // Unlike the -1 path, a missing or repeated ordinal in the table makes Single throw
            // instead of returning null.
            return _userDbService.SelectTicketCategories().Single(tc => tc.OrdinalNum == ticketCategoryOrdNum).Id;
        }

        /// <summary>
        /// Функция получения категории по id билета
        /// </summary>
        /// <param name="ticketId">id билета</param>
        /// <returns>категория</returns>
        public TicketCategory GetTicketCategoryIdByTicketId(Guid ticketId)
        {
            // The official store is asked first. Only a null there triggers the user store query,
            // whose result is returned as is, null included.
            var ticketCategory = _officialDbService.GetTicketCategoryByTicketId(ticketId);
            if (ticketCategory == null)
            {
                return _userDbService.GetTicketCategoryByTicketId(ticketId);
            }

            return ticketCategory;
        }

        /// <summary>
        /// Получить индекс категории обучающегося для выборки билетов
        /// </summary>
        /// <param name="ticketCategory">категория обучающегося</param>
        public int GetTicketCategoryIndex(TicketCategories ticketCategory)
        {
            // M, A1, A, B1, B and BE share ordinal 1. The C and D families plus Tm and Tb share 2,
            // and DOPOG alone gets 3. Any other value is logged at Info level and returns -1,
            // which GetTicketCategoryGuidByStudentCategory turns into null.
            switch (ticketCategory)
            {
                case TicketCategories.M:
                    return 1;
                case TicketCategories.A1:
                case TicketCategories.A:
                    return 1;
                case TicketCategories.B1:
                case TicketCategories.B:
                case TicketCategories.BE:
                    return 1;
                case TicketCategories.С1:
                case TicketCategories.С1Е:
                case TicketCategories.C:
                case TicketCategories.СЕ:
                    return 2;
                case TicketCategories.D1:
                case TicketCategories.D1E:
                case TicketCategories.D:
                case TicketCategories.DE:
                    return 2;
                case TicketCategories.Tm:
                case TicketCategories.Tb:
                    return 2;
                case TicketCategories.DOPOG:
                    return 3;
                default:
                    s_logger.Info("Unknown category requested: " + ticketCategory.ToString());
                    return -1;
            }
        }

        /// <summary>
        /// Получить имя категории
        /// </summary>
        /// <param name="category">id категории</param>
        public string GetTicketCategoryNameByStudentCategory(int category)
        {
            LocalizableString ticketCategoryDescription;

            // A new context is opened and disposed on every call, cache hits included, using the
            // connection string built from the configured DB path.
            using (var dbContext = new NetExamDbContext(DefaultConfiguration.GetConnectionString(ServiceSettings.Current.DBPath)))
            {
                if (!_ticketCategoryCache.TryGetValue(category, out ticketCategoryDescription))
                {
                    // Joins the student category's TicketCategoryId to the ticket category rows
                    // and keeps the first pair's Name and Description. No result means the student
                    // category is absent or points at no ticket category.
                    var ticketCategory = dbContext.StudentCategories.Where(x => x.Id == category).Join(
                        dbContext.TicketCategories,
                        sc => sc.TicketCategoryId,
                        tc => tc.Id,
                        (sc, tc) => new
                        {
                            tc.Name,
                            tc.Description
                        }).FirstOrDefault();

                    if (ticketCategory == null)
                    {
                        LocalizableString message = LocalizableString.Create(
                            "Datbase.NoTicketsForCategory",
                            "Для категории с id:{0} не найдено ни одного билета");

                        message.SetFormatArguments(category);

                        // The localized message, formatted with the category id, becomes the
                        // exception text.
                        throw new Exception(message);
                    }

                    // The key is built from the ticket category name, so a Name of "AB" gives
                    // "Lesson.ComplectAB", with Description as the fallback text.
                    ticketCategoryDescription = LocalizableString.Create(
                        $"Lesson.Complect{ticketCategory.Name}", ticketCategory.Description);

                    _ticketCategoryCache[category] = ticketCategoryDescription;
                }
            }

            // The LocalizableString is converted to the string return type here.
            return ticketCategoryDescription;
        }

        /// <summary>
        /// Получить список билетов по ID категории (из основной базы и при наличии - из служебной)
        /// </summary>
        /// <param name="ticketCategoryId">ID категории, по которой происходит отбор билетов</param>
        public IEnumerable<Ticket> GetTickets(Guid ticketCategoryId)
        {
            // Official tickets come first, and user tickets with the same CategoryId are appended
            // after them, so an empty official result still yields the user ones. Tickets are not
            // de-duplicated across the two stores.
            var ticketsList = _officialDbService.GetTicketsByTicketCategoryId(ticketCategoryId).ToList();

            ticketsList.AddRange(
                _userDbService.SelectTickets().Where(t => t.CategoryId == ticketCategoryId));

            return ticketsList;
        }

        /// <summary>
        /// Сохранить изменения
        /// </summary>
        public void SaveChanges()
        {
            // Only the user store is saved. Tickets from AddTicket go there, and this class only
            // reads from the official store.
            _userDbService.SaveChanges();
        }

        #endregion
    }
}
