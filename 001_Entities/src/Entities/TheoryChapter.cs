/*
 * A lesson chapter entity whose properties raise change notifications only when the new value
 * differs from the stored one. It exposes its articles two ways: as the Articles navigation
 * property and as a not-mapped, lazily built list of Checkable wrappers. The ILessonItem members
 * simply forward to TheoryKind and Articles. The OnPropertyChanged override ties the two article
 * views together: an "Articles" notification rebuilds the wrapper list and reattaches handlers,
 * and any wrapper change is re-raised as "CheckableArticles".
 */
using Common.NetExam;
using Dorleria.EF.Common;
using NetExam.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace NetExam.Theory.Entities
{
    /// <summary>
    /// Глава теоретического урока
    /// </summary>
    public class TheoryChapter : ObservableEntity, ILessonItem
    {
        #region Field

        private Guid _id;
        private int? _theoryKind;
        private string _name;
        private Guid _instructorId;
        /// <summary>
        /// Cached wrapper list, null until CheckableArticles is first read or an "Articles"
        /// notification arrives.
        /// </summary>
        private ObservableCollection<Checkable<TheoryArticle>> _checkableArticles = null;

        #endregion Field
        #region Properties

        /// <summary>
        /// Уникальный идентификатор
        /// </summary>
        public Guid Id
        {
            get => _id;
            set
            {
                if (_id != value)
                {
                    _id = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Тип урока (0 = Теоретический материал, 1 = Видеоурок,
        /// 2 = Вопросы для самоподготовки)
        /// </summary>
        public int? TheoryKind
        {
            get => _theoryKind;
            set
            {
                if (_theoryKind != value)
                {
                    _theoryKind = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Наименование главы
        /// </summary>
        public string Name
        {
            get => _name;
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Ссылка на пользователя, редактировавшего запись
        /// </summary>
        public Guid InstructorId
        {
            get => _instructorId;
            set
            {
                if (_instructorId != value)
                {
                    _instructorId = value;
                    OnPropertyChanged();
                }
            }
        }

        #endregion Properties
        #region Navigation properties

        /// <summary>
        /// Список статей главы теоретического урока
        /// </summary>
        public virtual ICollection<TheoryArticle> Articles { get; set; }

        #endregion Navigation properties
        #region Not mapped properties

        [NotMapped()]
        public ObservableCollection<Checkable<TheoryArticle>> CheckableArticles
        {
            get
            {
                // Built once from Articles as they stand at the first read, or empty if Articles
                // is null; later changes to Articles are picked up only through an "Articles"
                // notification.
                if (_checkableArticles == null)
                    _checkableArticles = new ObservableCollection<Checkable<TheoryArticle>>
                        ((Articles ?? Enumerable.Empty<TheoryArticle>()).Select(a => new Checkable<TheoryArticle>(a)));
                return _checkableArticles;
            }
        }

        #endregion Not mapped properties
        #region ILessonItem implementation

        [NotMapped()]
        public int? Kind { get => TheoryKind; set => TheoryKind = value; }

        [NotMapped()]
        public IEnumerable<ILessonSubItem> SubItems => Articles;

        #endregion ILessonItem implementation

        protected override void OnPropertyChanged(string property = null)
        {
            base.OnPropertyChanged(property);
            // Unlike the getter there is no null fallback here, so Articles must be non-null
            // whenever this notification is raised.
            if (property == "Articles")
            {
                _checkableArticles = new ObservableCollection<Checkable<TheoryArticle>>
                        (Articles.Select(a => new Checkable<TheoryArticle>(a)));
                SetArticleHandlers();
            }
        }

        /// <summary>
        /// Any property change on a wrapper becomes a CheckableArticles notification; it passes
        /// through the override above but does not match "Articles", so it triggers no rebuild.
        /// </summary>
        private void ArticlesChangedHandler(object sender, PropertyChangedEventArgs ea) => OnPropertyChanged("CheckableArticles");

        public void SetArticleHandlers()
        {
            // Reading the property forces the lazy build, so _checkableArticles is non-null in the
            // loop; each call adds one more subscription per wrapper.
            if (CheckableArticles != null)
                foreach (var article in _checkableArticles)
                    article.PropertyChanged += ArticlesChangedHandler;
        }

        /// <summary>
        /// Returns null when Name is unset.
        /// </summary>
        public override string ToString() => Name;
    }
}
