/*
 * Product identifiers, compared with the feature numbers of the protection key.
 */
namespace Dorleria.NetExam.Common.Enums
{
    public enum EProductType
    {
        Default = 1,
        Gims = 2
    }
}
