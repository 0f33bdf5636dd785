// Own code (missing in the first commit): the products; the value is the product id, the protection key's feature
// and the id in the content file's DBInfo.SupportedProductIdList.
namespace Dorleria.NetExam.Common.Enums
{
    public enum EProductType
    {
        Default = 1,
        Gims = 2
    }
}
