/*
 * Turns a ClientTestingStatus value into a status icon for a WPF binding, through Catel's
 * ValueConverterBase. The bitmaps are static, so they are loaded once and shared by every instance
 * of the converter. Some statuses share a picture: both processing states use rmk_exam and both
 * waiting states use rmk_wait. Any input that is not a known status gets the None icon.
 */
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using Catel.MVVM.Converters;
using SharedNetExam.WCF;

namespace Dorleria.NetExam.Controls.Tests
{
    public class ClientTestingStatusToImageConverter : ValueConverterBase
    {
        private static BitmapImage noneImage = new BitmapImage(new System.Uri("/NetExam;component/Pics/rmk_on.png", System.UriKind.Relative));
        private static BitmapImage processingImage = new BitmapImage(new System.Uri("/NetExam;component/Pics/rmk_exam.png", System.UriKind.Relative));
        private static BitmapImage processingTicketBonusImage = new BitmapImage(new System.Uri("/NetExam;component/Pics/rmk_exam.png", System.UriKind.Relative));
        private static BitmapImage successImage = new BitmapImage(new System.Uri("/NetExam;component/Pics/rmk_right.png", System.UriKind.Relative));
        private static BitmapImage failImage = new BitmapImage(new System.Uri("/NetExam;component/Pics/rmk_wrong.png", System.UriKind.Relative));
        private static BitmapImage viewInfoImage = new BitmapImage(new System.Uri("/NetExam;component/Pics/rmk_wait.png", System.UriKind.Relative));
        private static BitmapImage waitItIsYouImage = new BitmapImage(new System.Uri("/NetExam;component/Pics/rmk_wait.png", System.UriKind.Relative));

        /// <summary>
        /// C# runs static field initializers in the order they are written, so the image fields
        /// above must stay before this table or its entries would be null.
        /// </summary>
        private static readonly Dictionary<ClientTestingStatus, BitmapImage> statusImages = new Dictionary<ClientTestingStatus, BitmapImage>
        {
            {ClientTestingStatus.None, noneImage},
            {ClientTestingStatus.ProcessingTicket, processingImage},
            {ClientTestingStatus.ProcessingTicketBonus, processingTicketBonusImage},
            {ClientTestingStatus.Success, successImage},
            {ClientTestingStatus.Fail, failImage},
            {ClientTestingStatus.ViewInfo, viewInfoImage},
            {ClientTestingStatus.WaitIsItYou, waitItIsYouImage},
        };

        protected override object Convert(object value, System.Type targetType, object parameter)
        {
            // Null or a non-status value counts as None, so a null binding shows rmk_on.
            var clientStatus = value is ClientTestingStatus ? (ClientTestingStatus) value : ClientTestingStatus.None;

            // A status value missing from the table, such as a cast integer, also falls back to
            // the None image rather than throwing.
            if (statusImages.ContainsKey(clientStatus)) return statusImages[clientStatus];
            return statusImages[ClientTestingStatus.None];
        }
    }
}
