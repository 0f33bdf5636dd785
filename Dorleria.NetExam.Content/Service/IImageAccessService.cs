/*
 * Fetches image contracts for the given image Guids in one call.
 */
using System;
using System.Collections.Generic;
using SharedNetExam.WCF;

namespace Dorleria.NetExam.DB
{
    public interface IImageAccessService
    {
        List<ImageContract> GetImages(Guid[] images);
    }
}
