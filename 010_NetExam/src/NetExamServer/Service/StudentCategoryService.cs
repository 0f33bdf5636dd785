using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Dorleria.NetExam.DB;
using Dorleria.NetExam.DB.Entities;
using Dorleria.NetExam.Common;


namespace Dorleria.NetExam.Service
{
    /// <summary>
    /// Сервис для работы с категориями обучающихся
    /// </summary>
    public class StudentCategoryService : IStudentCategoryService
    {
        #region Constants

        /// <summary>
        /// ID категории "ДОПОГ"
        /// </summary>
        public const int DOPOG_CATEGORY_ID = 100;

        #endregion

        #region Fields

        private readonly IUserDbService _userDbService;

        /// <summary>
        /// Категории обучающихся, доступных для экзменов.
        /// </summary>
        private Dictionary<int, string> _studentCategories;

        /// <summary>
        /// Данные категории обучающихся
        /// </summary>
        private Dictionary<int, string> _studentCategoriesAll;

        #endregion

        #region Constructors

        /// <summary>Инициализирует сервис категорий обучающихся</summary>
        /// <param name="userDbService">Сервис для работы с обучающимися</param>
        public StudentCategoryService(IUserDbService userDbService)
        {
            _userDbService = userDbService;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Категории обучающихся, доступных для экзменов.
        /// </summary>
        public Dictionary<int, string> StudentCategories
        {
            get
            {
                if (_studentCategories == null)
                {
                    _studentCategories = StudentCategoriesFromDB
                        .Where(x => x.Key != DOPOG_CATEGORY_ID)
                        .ToDictionary(x => x.Key, x => x.Value);
                }

                return _studentCategories;
            }
        }

        /// <summary>
        /// Данные категории обучающихся
        /// </summary>
        public Dictionary<int, string> StudentCategoriesFromDB
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                if (_studentCategoriesAll == null)
                {
                    _studentCategoriesAll = _userDbService.SelectStudentCategories()
                        .OrderBy(x => x.Ordinal)
                        .Select(x => new {x.Id, x.Name})
                        .ToDictionary(x => x.Id, x => Language.Instance.Get(x.Name, x.Name));
                }

                return _studentCategoriesAll;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Получить категории обучающихся
        /// </summary>
        /// <returns>категории обучающихся</returns>
        public IDictionary<int, string> GetStudentCategories()
        {
            return StudentCategories;
        }

        /// <summary>
        /// Получить имя категории экзаменуемого
        /// </summary>
        /// <param name="category">категория экзаменуемого</param>
        /// <returns>имя категории экзаменуемого</returns>
        public string GetStudentCategoryName(int category)
        {
            var studentCategory = StudentCategories.FirstOrDefault(e => e.Key == category).Value;
            return studentCategory ?? "";
        }

        /// <summary>
        /// Получить категорию обучающегося по ID
        /// </summary>
        /// <param name="category">ID категории обучающегося</param>
        public StudentCategory GetStudentCategory(int category)
        {
            var studentCategory = _userDbService.SelectStudentCategories().FirstOrDefault(s => s.Id == category);
            return studentCategory;
        }
        #endregion
    }
}
