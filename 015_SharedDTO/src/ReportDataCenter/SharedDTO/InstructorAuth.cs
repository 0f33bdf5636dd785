/*
 * Carries a login and password pair as two public fields.
 */
namespace ReportsWebServer.SharedDTO
{
    public class InstructorAuth
    {
        public string Login;
        
        public string Password;
    }
}
