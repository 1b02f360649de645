/*
 * Links a source object to a target object, each qualified by an entity-type string, with link
 * options and a creation time; the class has no id of its own.
 */
using System;

namespace valdetor.DatabaseRepository.Models
{
    public class TblEntityLink
    {
        public DateTime DateCreated { get; set; }

        public string SourceEntityType { get; set; }

        public Guid SourceObjectId { get; set; }

        public string TargetEntityType { get; set; }

        public Guid TargetObjectId { get; set; }

        public string LinkOptions { get; set; }
    }
}
