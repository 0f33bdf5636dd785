using Dorleria.NetExam.Models;
using Dorleria.NetExam.Service;
using SharedNetExam.WCF;

namespace Dorleria.NetExam.TestGenerator
{
    /// <summary>
    /// Генератор, который использует схему, на основе которой формируются твикеты.
    /// Логика определяется при помощи контрола.
    /// </summary>
    public class DefaultTicketGenerator : ITestGenerator
    {
        /// <summary>
        /// Модель управления тестированием
        /// </summary>
        private readonly TestControlModel _testControlModel;

        /// <summary>
        /// Сервис билетов для взаимодействия с базой билетов.
        /// </summary>
        private readonly ITicketService _ticketService;

        public DefaultTicketGenerator(ITicketService ticketService)
        {
            _ticketService = ticketService;
        }

    }
}
