/*
 * Turns a ClientTestingStatus value into a localized status caption for a WPF binding. Each
 * caption comes from the localization service by key, with built-in Russian text passed as the
 * default. All captions are static, so they are looked up once, when the type is first used. Later
 * changes in the service do not reach them. Null, meaning no client state, shows a separate
 * no-connection caption.
 */
using System.Collections.Generic;
using Catel.MVVM.Converters;
using SharedNetExam.WCF;

namespace Dorleria.NetExam.Controls.Tests
{
    public class ClientTestingStatusToStringConverter : ValueConverterBase
    {
        private static readonly Dictionary<ClientTestingStatus, string> statusNames = new Dictionary<ClientTestingStatus, string>
        {
            {ClientTestingStatus.None, Dorleria.Toolkit.WPF.Localization.LocalizationService.Instance.GetValueOrDefault("Lesson.Default", "Готов к работе")},
            {ClientTestingStatus.ProcessingTicket, Dorleria.Toolkit.WPF.Localization.LocalizationService.Instance.GetValueOrDefault("Lesson.ProcessingTicket", "Тестирование")},
            {ClientTestingStatus.ProcessingTicketBonus, Dorleria.Toolkit.WPF.Localization.LocalizationService.Instance.GetValueOrDefault("Lesson.ProcessingTicketBonus", "Тестирование: доп. вопросы")},
            {ClientTestingStatus.Success, Dorleria.Toolkit.WPF.Localization.LocalizationService.Instance.GetValueOrDefault("Lesson.Success", "Оценка: cдал")},
            {ClientTestingStatus.Fail, Dorleria.Toolkit.WPF.Localization.LocalizationService.Instance.GetValueOrDefault("Lesson.Fail", "Оценка: не сдал")},
            {ClientTestingStatus.ViewInfo, Dorleria.Toolkit.WPF.Localization.LocalizationService.Instance.GetValueOrDefault("Lesson.ViewInfo", "Ознакомление с инструкцией")},
            {ClientTestingStatus.WaitIsItYou, Dorleria.Toolkit.WPF.Localization.LocalizationService.Instance.GetValueOrDefault("Lesson.WaitItIsYou", "Подтверждение данных")},
        };

        /// <summary>
        /// This is declared after the table but is not used by it, so their order does not matter.
        /// </summary>
        private static string noConnectionStatus = Dorleria.Toolkit.WPF.Localization.LocalizationService.Instance.GetValueOrDefault("Lesson.NoConnection", "Нет соединения");

        protected override object Convert(object value, System.Type targetType, object parameter)
        {
            // Null maps to the no-connection caption, while a non-null value of another type
            // becomes None and shows the default ready caption.
            if (value == null) return noConnectionStatus;

            var clientStatus = value is ClientTestingStatus ? (ClientTestingStatus) value : ClientTestingStatus.None;

            if (statusNames.ContainsKey(clientStatus)) return statusNames[clientStatus];
            // Unlike the image converter, a status value missing from the table gets the
            // no-connection caption, not the None one.
            return noConnectionStatus;
        }
    }
}
