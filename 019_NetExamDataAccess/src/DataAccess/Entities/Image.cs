/*
 * Stores an image as a large and a small byte array, with a name, a required category, archive and
 * ownership flags and a Hash guid, linked to the questions that show it.
 */
namespace Dorleria.NetExam.DB.Entities
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;

    public class Image
    {
        #region Public Properties

        public Guid Id { get; set; }

        /// <summary>
        /// MaxLength without a length declares both arrays unbounded in the model.
        /// </summary>
        [MaxLength]
        public byte[] BigImage { get; set; }

        [MaxLength]
        public byte[] SmallImage { get; set; }

        public string Name { get; set; }

        public Guid CategoryId { get; set; }

        /// <summary>
        /// Определяет, является ли изображения собственным
        /// </summary>
        public bool IsUserOwner { get; set; }

        public bool IsArchive { get; set; }

        public Guid Hash { get; set; }
        
        public virtual ICollection<Question> Questions { get; set; }

        public virtual QuestionCategory QuestionCategory { get; set; }

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// IsUserOwner is set to false explicitly and Questions starts empty. QuestionCategory
        /// stays null until it is assigned or loaded.
        /// </summary>
        public Image()
        {
            this.IsUserOwner = false;
            this.Questions = new List<Question>();
        }

        #endregion
    }
}
