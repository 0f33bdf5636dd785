/*
 * Image service for Gims: the same as ImageService but with its own default, authorisation and
 * logo pictures. These are WPF pack URIs into the application's resources, and the default picture
 * sits under the theme folder.
 */
using Dorleria.NetExam.Common;

namespace Dorleria.NetExam.Service
{
    public class GimsImageService : ImageService
    {
        public override string DefaultPicBig { get; } = "pack://application:,,,/Pics/" + CommonConfiguration.ThemeStyleName + "/default_pic_big_gims.png";
        public override string AuthorizationPic { get; } = "pack://application:,,,/Pics/authorisation_gims.png";
        public override string LogoPic { get; } = "pack://application:,,,/Pics/logo_gims.png";

        public GimsImageService(IOfficialDbService officialDbService, IUserDbService userDbService)
            : base(officialDbService, userDbService)
        {
        }
    }
}
