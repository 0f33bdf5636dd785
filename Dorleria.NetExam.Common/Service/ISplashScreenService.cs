namespace Dorleria.NetExam.Service
{
    /// <summary>
    /// Сервис управления формой заставки
    /// </summary>
    public interface ISplashScreenService
    {
        /// <summary>
        /// Shows the splash form; the flags decide whether it closes itself and whether it stays on
        /// top.
        /// </summary>
        void Show(bool autoClose, bool topMost);
    }
}
