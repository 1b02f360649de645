using System;
using System.Collections.Generic;

namespace valdetor.Email.Dto
{
    /// <summary>
    /// A group of recipients loaded for an alert mail: the group's id and name, and one address per member.
    /// </summary>
    public class EmailGroup
    {
        public EmailGroup(Guid groupId, string name)
        {
            GroupId = groupId;
            Name = name;
        }

        public Guid GroupId { get; }

        public string Name { get; }

        public List<string> Emails { get; } = new List<string>();
    }
}
