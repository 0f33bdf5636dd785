/*
 * Loads image contracts by their ids, opening a database context from the configured path on each
 * call and delegating the lookup to the injected image service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorleria.NetExam.Common;
using Dorleria.NetExam.Service;
using Dorleria.NetExam.Settings;
using SharedNetExam.WCF;

namespace Dorleria.NetExam.DB
{
    public class ImageAccessService : IImageAccessService
    {
        private readonly Service.IImageService _imageService;

        public ImageAccessService(Service.IImageService imageService)
        {
            _imageService = imageService;
        }

        public List<ImageContract> GetImages(Guid[] images)
        {
            using (var context = new NetExamDbContext(DefaultConfiguration.GetConnectionString(ServiceSettings.Current.DBPath)))
            {
                // ToList materializes the results before the using block disposes the context, so
                // nothing enumerates the query after disposal.
                return _imageService.GetImagesByIds(images, (INetExamDbContext)context).ToList();
            }
        }
    }
}
