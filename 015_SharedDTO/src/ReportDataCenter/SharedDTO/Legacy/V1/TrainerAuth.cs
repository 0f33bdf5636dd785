/*
 * Carries a login and password pair as two public fields.
 */
namespace ReportsWebServer.SharedDTO.Legacy.V1
{
    public class TrainerAuth
    {
        public string Login;
        public string Password;
    }
}
