/*
 * Carries an image's ID together with its large and small forms as bytes.
 */
using System;

namespace SharedNetExam.WCF
{
    public class ImageContract
    {
        public Guid ImageId { get; set; }
        public byte[] LargeImage { get; set; }
        public byte[] SmallImage { get; set; }
    }
}
