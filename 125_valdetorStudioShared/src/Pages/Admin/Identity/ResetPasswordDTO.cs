/*
 * Holds a new password and its confirmation for an admin reset.
 */
using System.ComponentModel.DataAnnotations;


namespace valdetor.Studio.Shared.Pages.Admin.Identity
{
    public record ResetPasswordDTO
    {
        public string Password { get; set; }

        public string ConfirmPassword { get; set; }
    }
}
