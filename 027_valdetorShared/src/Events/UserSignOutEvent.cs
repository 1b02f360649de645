/*
 * Event payload carrying a list of user emails, which is null unless set.
 */
using System.Collections.Generic;

namespace valdetor.Shared.Events;

public class UserSignOutEvent
{
    public List<string> UserEmails { get; set; }
}
