/*
 * Supplies image resources: fixed pack URIs for the default, authorisation and logo pictures, and
 * id lookups that merge images from the official and user databases. The constructor reads a
 * HasBigPictures flag from the 32-bit view of the local machine registry and passes it to the
 * official database service before any lookup can run. Both GetImagesByIds overloads map entities
 * to ImageContract the same way, listing official images first and user images after.
 */
using Dorleria.NetExam.Common;
using Dorleria.NetExam.DB;
using Dorleria.NetExam.DB.Entities;

using Microsoft.Win32;

using NLog;

using SharedNetExam.WCF;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Dorleria.NetExam.Service
{
    public class ImageService : IImageService
    {
        private static readonly ILogger s_logger = LogManager.GetCurrentClassLogger();

        private readonly IOfficialDbService _officialDbService;

        private readonly IUserDbService _userDbService;

        /// <summary>
        /// The path includes the configured server key name; it is read during construction, so
        /// overriding it changes where HasBigPictures is looked up.
        /// </summary>
        protected virtual string RegisterKey { get; } = $@"Software\Dorleria Development\{CommonConfiguration.ServerRegKey}\Version";
        /// <summary>
        /// Pack URIs point at resources inside the application; the folder of the big default
        /// picture depends on the theme name.
        /// </summary>
        public virtual string DefaultPicBig { get; } = "pack://application:,,,/Pics/" + CommonConfiguration.ThemeStyleName + "/default_pic_big.png";
        public virtual string AuthorizationPic { get; } = "pack://application:,,,/Pics/authorisation.png";
        public virtual string LogoPic { get; } = "pack://application:,,,/Pics/logo.png";

        public ImageService(IOfficialDbService officialDbService, IUserDbService userDbService)
        {
            _officialDbService = officialDbService;
            _userDbService = userDbService;
            // Any failure here, such as a missing or non-integer HasBigPictures value making the
            // int cast throw, is logged and swallowed, and then SetUseBigPictures is not called.
            try
            {
                string fullSubKey = RegisterKey;

                s_logger.Info("Read HasBigPictures key {0}", fullSubKey);

                // Registry32 selects the 32-bit view, so on a 64-bit system the key is read where
                // 32-bit programs see it.
                using (RegistryKey parentKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(fullSubKey))
                {
                    if (parentKey != null)
                    {
                        // Only the value 1 turns big pictures on; any other integer turns them
                        // off.
                        bool useBigPictures = ((int)parentKey.GetValue("HasBigPictures")) == 1;
                        s_logger.Info("Use big pictures == {0}", useBigPictures);
                        officialDbService.SetUseBigPictures(useBigPictures);
                    }
                    else
                    {
                        s_logger.Info("Open key {0} return null", fullSubKey);
                    }
                    
                }
            }
            catch (Exception ex)
            {
                s_logger.Error(ex);
            }
        }

        /// <summary>
        /// imageSize reaches only the official lookup; user images are filtered by id alone and
        /// mapped with both image fields.
        /// </summary>
        public IEnumerable<ImageContract> GetImagesByIds(Guid[] imageIds, bool? imageSize)
        {
            List<ImageContract> result = _officialDbService.GetImagesByIds(imageIds, imageSize)
                                                           .Select(x => new ImageContract
                                                                      { ImageId = x.Id, LargeImage = x.BigImage, SmallImage = x.SmallImage }).ToList();

            // The results are appended without removing duplicates, so an id found in both stores
            // yields two contracts.
            result.AddRange(_userDbService.SelectImages(null).Where(i => imageIds.Contains(i.Id)).Select(x => new ImageContract
                                                                                                          { ImageId = x.Id, LargeImage = x.BigImage, SmallImage = x.SmallImage }).ToList());
            return result;
        }

        /// <summary>
        /// Same merge as the overload above, except that official images get no size choice and
        /// user images are read through the given context.
        /// </summary>
        public IEnumerable<ImageContract> GetImagesByIds(Guid[] imageIds, INetExamDbContext context)
        {
            List<ImageContract> result = _officialDbService.GetImagesByIds(imageIds, null)
                                                           .Select(x => new ImageContract
                                                                      { ImageId = x.Id, LargeImage = x.BigImage, SmallImage = x.SmallImage }).ToList();

            result.AddRange(_userDbService.SelectImages(context).Where(i => imageIds.Contains(i.Id)).Select(x => new ImageContract
                                                                                                          { ImageId = x.Id, LargeImage = x.BigImage, SmallImage = x.SmallImage }).ToList());
            return result;
        }
    }
}
