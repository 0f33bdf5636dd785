/*
 * Builds a short localized label for a Question from its category ordinal, its ticket name and its
 * one-based position, for use in WPF bindings. The three services are resolved once from Catel's
 * default service locator when the converter is created, and each conversion queries them by the
 * question's Id. Only one-way conversion is supported.
 */
using Catel.IoC;
using Dorleria.NetExam.DB.Entities;
using Dorleria.NetExam.Service;
using Dorleria.Toolkit.WPF.Localization;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Dorleria.NetExam.Converters
{
    internal class QuestionToQuestionNumberTemplateConverter : IValueConverter
    {
        private readonly IQuestionService _questionService;
        private readonly IQuestionCategoryService _questionCategoryService;
        private readonly ITicketService _ticketService;

        public QuestionToQuestionNumberTemplateConverter()
        {
            _questionService = ServiceLocator.Default.ResolveType<IQuestionService>();
            _questionCategoryService = ServiceLocator.Default.ResolveType<IQuestionCategoryService>();
            _ticketService = ServiceLocator.Default.ResolveType<ITicketService>();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Question questionEntity)
            {
                // The template's placeholders are filled in order: {0} with the category ordinal,
                // {1} with the trimmed ticket name, {2} with the question number.
                var templateThemeTiketQuestion = LocalizationService.Instance.GetValueOrDefault("QuestionSubItemControl.TemplateThemeTiketQuestion", "Т{0} Б{1} В{2} ");
                var themeNumber = _questionCategoryService.GetQuestionCategoryByQuestionId(questionEntity.Id).Ordinal;

                // The first eight characters of the ticket name are dropped and the rest is kept;
                // a ten-character name leaves its last two characters, and a name shorter than
                // eight throws ArgumentOutOfRangeException.
                var ticketNumber = _ticketService.GetTicketNameByQuestionId(questionEntity.Id).Remove(0, 8);
                // OriginalNum is stored from zero, so 0 is shown as 1.
                var questionNumber = questionEntity.OriginalNum + 1;
                return string.Format(templateThemeTiketQuestion, themeNumber, ticketNumber, questionNumber);
            }

            // Any value that is not a Question, null included, yields an empty label.
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotImplementedException();
    }
}
