using System;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// A pristine TblTinyUrlUser exists from valdetor 43 on; the routine that creates and populates it ships with valdetor 44, so
/// the table is empty until then. 
/// Records that a given user has already been directed through a tiny URL, keyed by the link id and the user id, so that someone who
/// has followed the same link before is recognised as returning and is sent straight through.
/// </summary>
public partial class TblTinyUrlUser
{
    /// <summary>
    /// The tiny URL the user has already followed. Part of the primary key, together with UserId.
    /// </summary>
    public Guid TinyUrlId { get; set; }

    /// <summary>
    /// The user who has already followed the tiny URL. Part of the primary key, together with TinyUrlId.
    /// </summary>
    public Guid UserId { get; set; }

    /// <summary>
    /// When the link table entry was created, in Valdetor standard date/time format.
    /// </summary>
    public DateTime DateCreated { get; set; }

    /// <summary>
    /// Navigation for TinyUrlId; a row cannot name a link that does not exist.
    /// </summary>
    public virtual TblTinyUrl TinyUrl { get; set; } = null!;

    /// <summary>
    /// Navigation for UserId; together with TinyUrlId this forms the key, so one user is recorded
    /// once per link.
    /// </summary>
    public virtual TblUser User { get; set; } = null!;
}
