/*
 * Maps the ImageMapping entity to the ImageMappings table. It has an Id key and required source
 * and target file names, each limited to 260 characters.
 */
using Dorleria.EF.Common;

namespace Dorleria.NetExam.Infrastructure.Shared.Configurations
{
	using Entities;

	internal class ImageMappingConfiguration : EntityTableConfirugation<ImageMapping>, IDbSchemaProvider
	{
		#region Constructors

		/// <summary>
		/// Creates an instance of table configurator.
		/// </summary>
		/// <param name="schema">DB schema.</param>
		public ImageMappingConfiguration(string schema = "") : base("ImageMappings")
		{
			this.HasKey(x => x.Id);
			this.RegisterColumn(x => x.Id, "Id").IsRequired();
			// Both file name columns are required, so neither can be null in the table.
			this.RegisterColumn(x => x.SourceFileName, "SourceFileName").IsRequired().HasMaxLength(260);
			this.RegisterColumn(x => x.TargetFileName, "TargetFileName").IsRequired().HasMaxLength(260);
		}

		#endregion
	}
}
