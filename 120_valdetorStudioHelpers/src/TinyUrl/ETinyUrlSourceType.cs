using System.ComponentModel.DataAnnotations;

namespace valdetor.Studio.Helpers.TinyUrl
{
    /// <summary>
    /// Values start at 1, so an unset zero matches no member. The member names are written into
    /// links as sourcetag.
    /// </summary>
    public enum ETinyUrlSourceType
    {
        [Display(Name = "Studio")]
        studio = 1,
        [Display(Name = "Email")]
        email = 2,
        [Display(Name = "Studio Generated")]
        studiogenerated = 3,
        [Display(Name = "User Copied")]
        usercopied = 4
    }
}
