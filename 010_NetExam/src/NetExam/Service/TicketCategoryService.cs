/*
 * Ticket categories are numbered upward from M = 0, so the seventeenth and last member, DOPOG, is
 * 16.
 */
namespace Dorleria.NetExam.Service
{
    public enum TicketCategories
    {
        M = 0, A1, A, B1, B, BE, С1, С1Е, C, СЕ, 
        D1, D1E, D, DE, Tm, Tb, DOPOG
    }
}
