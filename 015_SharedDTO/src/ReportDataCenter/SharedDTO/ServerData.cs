/*
 * Adds nothing, so it behaves exactly as an InstructorData.
 */
namespace ReportsWebServer.SharedDTO
{
    public class ServerData : InstructorData
    {
    }
}
