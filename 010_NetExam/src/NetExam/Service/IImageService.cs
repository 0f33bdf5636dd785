/*
 * Declares image lookups by an array of Guids, either with an optional nullable size flag or
 * inside a database context the caller supplies. It also exposes a read-only logo string.
 */
using System;
using System.Collections.Generic;
using Dorleria.NetExam.DB;
using SharedNetExam.WCF;

namespace Dorleria.NetExam.Service
{
    public interface IImageService
    {
        IEnumerable<ImageContract> GetImagesByIds(Guid[] imageHash, bool? imageSize = null);
        IEnumerable<ImageContract> GetImagesByIds(Guid[] imageIds, INetExamDbContext context);
        string LogoPic { get; }
    }
}
