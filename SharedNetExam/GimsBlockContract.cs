using System;
using System.Collections.Generic;

namespace SharedNetExam
{
    /// <summary>A block of a GIMS ticket as the client PC shows it.</summary>
    public class GimsBlockContract
    {
        public string Name { get; set; }
        public string TestName { get; set; }
        /// <summary>
        /// Several subsection names may come with the one SubsectionId below.
        /// </summary>
        public IEnumerable<string> SubsectionNameList { get; set; }
        public Guid SubsectionId { get; set; }
        public List<Guid> QuestionIdList { get; set; }
    }
}
