// Own code (missing in the first commit): the pictures of questions for the exam service (ImageAccessService
// implements it) and the process-wide instance the bootstrapper sets.
using System;
using System.Collections.Generic;
using SharedNetExam.WCF;

namespace Dorleria.NetExam.DB
{
    public interface IImageAccessService
    {
        List<ImageContract> GetImages(Guid[] images);
    }

    public static class ImageAccessServiceManager
    {
        public static IImageAccessService ImageAccessService { get; set; }
    }
}
