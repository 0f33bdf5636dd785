/*
 * Supplies the product-specific resources that the shared ImageService base needs: a registry key
 * path and pack URIs for the default large picture, the authorization picture and the logo. The
 * large picture path depends on CommonConfiguration.ThemeStyleName. The constructor only forwards
 * the database services.
 */
using Dorleria.NetExam.Common;


namespace Dorleria.NetExam.Service
{
    public class WeltetorImageService : ImageService
    {
        protected override string RegisterKey { get; } = @"Software\Dorleria Development\NetExam_WELTETOR_Server_31102019\Version";
        public override string DefaultPicBig { get; } = "pack://application:,,,/Pics/" + CommonConfiguration.ThemeStyleName + "/default_pic_big-ReleaseWELTETOR.png";
        public override string AuthorizationPic { get; } = "pack://application:,,,/Pics/authorisationWeltetor.png";
        public override string LogoPic { get; } = "pack://application:,,,/Pics/logo_weltetor.png";

        public WeltetorImageService(IOfficialDbService officialDbService, IUserDbService userDbService)
            : base(officialDbService, userDbService)
        {
        }
    }
}
