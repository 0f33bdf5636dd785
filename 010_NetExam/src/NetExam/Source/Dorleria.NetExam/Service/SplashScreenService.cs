using System.Windows;

namespace Dorleria.NetExam.Service
{
	/// <summary>
	///     Сервис управления формой загрузки
	/// </summary>
	/// <inheritdoc cref="ISplashScreenService" />
	public class SplashScreenService : ISplashScreenService
	{
		/// <summary>
		///     Форма заставки
		/// </summary>
		private readonly SplashScreen _splashScreen;

		/// <summary>
		///     Initializes a new instance of the SplashScreenService class.
		/// </summary>
		public SplashScreenService(string resourceName)
		{
			_splashScreen = new SplashScreen(resourceName);
		}

		/// <summary>
		///     Показать форму заставки
		/// </summary>
		/// <param name="autoClose">если форма должна отображаться в течение фиксированного отрезка времени, установите значение true; если форма должна закрываться на основании внешних событий, установите значение false</param>
		/// <param name="topMost">true, чтобы отобразить окно заставки как TopMost; в противном случае — false.</param>
		public void Show(bool autoClose, bool topMost)
		{
			_splashScreen.Show(autoClose, topMost);
		}
	}
}
