// Own code (missing in the first commit): a question picture as the exam service sends it (ImageService fills it).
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
