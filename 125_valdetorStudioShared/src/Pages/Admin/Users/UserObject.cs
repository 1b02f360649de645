namespace valdetor.Studio.Shared.Pages.Admin.Users
{
    /// <summary>
    /// A user as the admin user dialogs hand it around.
    /// </summary>
    public class UserObject
    {
        public string Email { get; set; }
    }
}
