/*
 * Supplies display text for one item bound to either a question category or a question. ThemeName
 * gives the category name or the question text. For a category, ThemeCategory labels which of the
 * ticket categories AB and CD contain its questions. Both properties read DataContext on each
 * access, and ThemeCategory queries the question service on every read.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Dorleria.NetExam.DB.Entities;
using Dorleria.NetExam.Service;
using Dorleria.Toolkit.Localization;

namespace Dorleria.NetExam.Controls.Instructor
{
    /// <summary>
    /// Interaction logic for ThemeSubItemControl.xaml
    /// </summary>
    public partial class ThemeSubItemControl
    {
        private readonly IQuestionService _questionService;

        public bool IsCategoryLabel { get; set; }

        public ThemeSubItemControl()
        {
            InitializeComponent();

            _questionService = Catel.IoC.ServiceLocator.Default.ResolveType<IQuestionService>();
        }
        public string ThemeName
        {
            get
            {
                // Any other or a null data context yields an empty name.
                if (DataContext is QuestionCategory)
                {
                    return ((QuestionCategory)DataContext).Name;
                }
                else if (DataContext is Question)
                {
                    return ((Question)DataContext).Text;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public string ThemeCategory
        {
            get
            {
                QuestionCategory questionCategory = DataContext as QuestionCategory;

                if (questionCategory == null)
                {
                    return "";
                }

                // One query per ticket category; Any only tests whether at least one matching
                // question exists.
                var hasCategory1 = _questionService.GetQuestionsByQuestionCategoryAndTicketCategory(questionCategory.Id, TicketCategoryService.CATEGORY_AB).Any();
                var hasCategory2 = _questionService.GetQuestionsByQuestionCategoryAndTicketCategory(questionCategory.Id, TicketCategoryService.CATEGORY_CD).Any();

                // For example, a category with questions only in CD fails the first two checks and
                // gets the CD label; one with neither gets an empty string.
                if (hasCategory1 && hasCategory2)
                {
                    return LocalizationService.Instance.GetValueOrDefault(
                        "ThemeSubItemControl.ThemeABCD", "AB,CD");
                }
                if (hasCategory1)
                {
                    return LocalizationService.Instance.GetValueOrDefault(
                        "ThemeSubItemControl.ThemeAB", "AB");
                }
                if (hasCategory2)
                {
                    return LocalizationService.Instance.GetValueOrDefault(
                        "ThemeSubItemControl.ThemeCD", "CD");
                }
                
                return "";
            }
        }
    }
}
