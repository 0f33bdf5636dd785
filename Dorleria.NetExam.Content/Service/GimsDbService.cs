// Own code (missing in the first commit): the GIMS product's content DB service, which the bootstrapper registers as
// IOfficialDbService and MigrationGims*DbSource derive from. WeltetorDbService is that service (the GIMS product
// configuration is WeltetorProductConfiguration; it holds the group/leaf-group members GimsCatalogizer needs).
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
