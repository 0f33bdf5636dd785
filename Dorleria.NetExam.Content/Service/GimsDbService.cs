/*
 * Gims database service: WeltetorDbService unchanged, with both of its constructors passed
 * through.
 */
namespace Dorleria.NetExam.Service
{
    public class GimsDbService : WeltetorDbService
    {
        public GimsDbService()
        {
        }

        public GimsDbService(string strDbName) : base(strDbName)
        {
        }
    }
}
