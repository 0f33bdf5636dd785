#region Using
using System; 
using Dorleria.NetExam.Infrastructure.Common;
#endregion
 
namespace Dorleria.NetExam.Infrastructure.Entities
{
	/// <summary>
	/// Represents imageMapping data domain object
	/// </summary>
	public class ImageMapping : IEntity, IEntity<System.Guid>
	{		
		#region Private Members
		private System.Guid _id;		
		#endregion
 
		#region Ctor
		/// <summary>
		/// Initializes a new instance of the <see cref="ImageMapping "/> class.
		/// </summary>
		public ImageMapping()
		{	
			_id=Guid.NewGuid();
		}
		
		/// <summary>
		///  Initializes a new instance of the <see cref="ImageMapping "/> class.
		/// </summary>
		/// <param name="id">The id.</param>
		public ImageMapping(System.Guid id)
		{
			this._id = id;						
		}
		#endregion
		
		#region Public Properties		
		/// <summary>
		/// Gets/Sets the id
		/// </summary>
		public System.Guid	Id
		{
			get { return _id ; } 
			set { _id = value; }
		}


        /// <summary>
        /// Gets/Sets the sourceFileName
        /// </summary>
        public string SourceFileName
        {
            get;
            set;
        }

        /// <summary>
		/// Gets/Sets the targetFileName
		/// </summary>
        public string TargetFileName
        {
			get;
			set;
        }		
		#endregion	
	}
}
