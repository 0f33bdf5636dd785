/*
 * Extends the generic IService over Image with two image-specific lookups.
 */
using System;
using System.Collections.Generic;
using Dorleria.NetExam.Infrastructure.Common;
using Dorleria.NetExam.Infrastructure.Entities;

namespace Dorleria.NetExam.Infrastructure.Services
{
    public interface IImagesService : IService<Image>
    {
        /// <summary>
        /// Each result pairs an image Guid with its bytes.
        /// </summary>
        List<Tuple<Guid, byte[]>> LoadSmallImages(IEnumerable<Guid> imagesToLoad);

        Image GetByName(string name);
    }
}
