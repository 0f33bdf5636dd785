/*
 * A global, settable slot for the image access service; it stays null until assigned.
 */
namespace Dorleria.NetExam.DB
{
    public static class ImageAccessServiceManager
    {
        public static IImageAccessService ImageAccessService { get; set; }
    }
}
