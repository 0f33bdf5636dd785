/*
 * Maps Image to the Images table with Id as the key. Both image columns and Name, capped at 1024
 * characters, are optional, while CategoryId and IsUserOwner are required; IsUserOwner goes to the
 * lower-case column isUserOwner.
 */
using Dorleria.EF.Common;
using Dorleria.NetExam.Infrastructure.Entities;

namespace Dorleria.NetExam.Infrastructure.Shared.Configurations
{
    internal class ImageConfiguration : EntityTableConfirugation<Image>
    {
        public ImageConfiguration(string schema = "")
            : base("Images")
        {
            HasKey(x => x.Id);
            RegisterColumn(x => x.Id, "id").IsRequired();
            RegisterColumn(x => x.BigImage, "bigImage").IsOptional();
            RegisterColumn(x => x.SmallImage, "smallImage").IsOptional();
            RegisterColumn(x => x.Name, "name").IsOptional().HasMaxLength(1024);
            RegisterColumn(x => x.CategoryId, "categoryId").IsRequired();
            RegisterColumn(x => x.IsUserOwner, "isUserOwner").IsRequired();
        }
    }
}
