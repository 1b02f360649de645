using System;

namespace valdetor.Engine.Model.Super
{
    public partial class SuperLog
    {
        /// <summary>
        /// When the log was last changed after it was built; null while it is as built. A notebook
        /// takes it into the latest modification date of its hierarchy.
        /// </summary>
        public DateTime? LastModifiedDate { get; set; }
    }
}
