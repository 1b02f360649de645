using System;
using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// A pristine TblTinyUrl exists from valdetor 43 on; the routine that creates and populates it ships with valdetor 44, so
/// the table is empty until then. 
/// It stores the Urls passed from the portal when starting a case.
/// Note:  When this is created the AcceptTerms must be set to true in the TblUser table for the user if this has not been checked prior.
/// </summary>
public partial class TblTinyUrl
{
    /// <summary>
    /// The short GUID that identifies this link; it is what appears in the portal's tiny URL.
    /// </summary>
    public Guid TinyUrlId { get; set; }

    /// <summary>
    /// When the link was created, in Valdetor standard date/time format.
    /// </summary>
    public DateTime DateCreated { get; set; }

    /// <summary>
    /// When the link stops being honoured, in Valdetor standard date/time format; null means it never expires.
    /// </summary>
    public DateTime? ExpiryDate { get; set; }

    /// <summary>
    /// The stored query-string for this link; new users are directed to the Url with these appended as query parameters.
    /// </summary>
    public string UrlParameters { get; set; } = null!;

    /// <summary>
    /// The Url that new users are directed to.
    /// </summary>
    public string Url { get; set; } = null!;

    /// <summary>
    /// Who created the link; null when it was created without a known user.
    /// </summary>
    public Guid? CreatedBy { get; set; }

    /// <summary>
    /// Each entry is a user who has already followed this link; one who has not is treated as new
    /// and directed to Url with UrlParameters appended.
    /// </summary>
    public virtual ICollection<TblTinyUrlUser> TblTinyUrlUsers { get; set; } = new List<TblTinyUrlUser>();
}
