/*
 * Theory article entity that raises a change notification whenever a property gets a new value, so
 * bound views refresh. The chapter link can be reached three ways: ChapterId, which is mapped to
 * the database; ParentId, an unmapped alias over the same field; and Parent, an ILessonItem view
 * of the Chapter navigation property. IsVideo is worked out from Text rather than stored.
 */
using Common.NetExam;
using Dorleria.EF.Common;
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.IO;
using System.Linq;

namespace NetExam.Theory.Entities
{
    /// <summary>
    /// Статья теоретического урока
    /// </summary>
    public class TheoryArticle : ObservableEntity, ILessonSubItem
    {
        #region Field

        private Guid _id;
        /// <summary>
        /// ParentId and ChapterId both use this field, so writing either one changes both.
        /// </summary>
        private Guid? _chapterId;
        private string _title;
        private string _text;
        private int? _originalNum;
        private string _flowDoc;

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
                // Assigning the current value raises no notification, and the same guard appears
                // in every setter below.
                if (_id != value)
                {
                    _id = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Id родительской главы
        /// </summary>
        [NotMapped()]
        public Guid? ParentId
        {
            get => _chapterId;
            set
            {
                // Raises a notification for Chapter as well as for its own name. Only the key
                // field changes; the Chapter object itself is left as it was.
                if (_chapterId != value)
                {
                    _chapterId = value;
                    OnPropertyChanged("Chapter");
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Id родительской главы в БД
        /// </summary>
        public Guid? ChapterId
        {
            get => _chapterId;
            set
            {
                // Raises a notification for Parent as well as for its own name. The Chapter
                // navigation object is not reassigned here.
                if (_chapterId != value)
                {
                    _chapterId = value;
                    OnPropertyChanged("Parent");
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Заголовок
        /// </summary>
        public string Title
        {
            get => _title;
            set
            {
                if (_title != value)
                {
                    _title = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Текст статьи
        /// </summary>
        public string Text
        {
            get => _text;
            set
            {
                if (_text != value)
                {
                    _text = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Оригинальный ID статьи из Access-базы
        /// </summary>
        public int? OriginalNum
        {
            get => _originalNum;
            set
            {
                if (_originalNum != value)
                {
                    _originalNum = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Расширенное форматирование для текста статьи в виде Flow-документа
        /// </summary>
        public string FlowDoc
        {
            get => _flowDoc;
            set
            {
                if (_flowDoc != value)
                {
                    _flowDoc = value;
                    OnPropertyChanged();
                }
            }
        }

        #endregion Properties
        #region Navigation properties

        /// <summary>
        /// Родительская глава теоретического урока
        /// </summary>
        public virtual TheoryChapter Chapter { get; set; }

        #endregion Navigation properties
        #region ILessonSubItem implementation

        [NotMapped()]
        public ILessonItem Parent
        {
            get => Chapter;
            set
            {
                // Only a TheoryChapter is accepted. Null or any other ILessonItem throws
                // InvalidCastException, so clear a parent through Chapter or ChapterId instead.
                if (value is TheoryChapter chapter)
                    Chapter = value as TheoryChapter;
                else
                    throw new InvalidCastException("Can't set ILessonItem, value is not TheoryChapter");
                // Raised on every successful assignment, even when the same chapter is set again.
                // This setter does not write ChapterId itself.
                OnPropertyChanged("Parent");
            }
        }

        [NotMapped]
        public bool IsVideo
        {
            get
            {
                // Treats Text as a file path. "C:\Media\Video\intro.mp4" gives the folder
                // "C:\Media\Video", whose upper-case form contains VIDEO, so the result is true. A
                // bare "intro.mp4" gives an empty folder and false. The match is on a substring,
                // so a folder named "Videos" also counts.
                if (!string.IsNullOrEmpty(Text))
                {
                    try
                    {
                        var folder = Path.GetDirectoryName(Text);
                        return (folder != null) && folder.ToUpperInvariant().Contains("VIDEO");
                    }
                    catch { }
                }
                // Reached when Text is empty, when no folder name contains VIDEO, or when
                // GetDirectoryName throws on a malformed path, because that exception is
                // swallowed.
                return false;
            }
        }

        #endregion ILessonSubItem implementation

        /// <summary>
        /// Shows the title in lists and bindings; the title may be null.
        /// </summary>
        public override string ToString() => Title;
    }
}
