/*
 * Flattens a user's profile, role and disabled status into one record for the admin identity
 * pages. It merges identity fields (name, email, phone, company) with the user row's display name
 * and disabled flag. Two static factories build it from different sources.
 */
using valdetor.DatabaseRepository.Models;
using valdetor.IdentityAuthentication.Models;


namespace valdetor.Studio.Shared.Pages.Admin.Identity
{
    public record ApplicationUserDTO
    {
        public string DisplayName { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Email { get; set; }

        public string PhoneNumber { get; set; }

        public string RoleName { get; set; }

        public int RoleId { get; set; }

        public string Company { get; set; }

        public bool Disabled { get; set; }

        /// <summary>
        /// The private setter leaves this to the object initializers in the two factories, since no
        /// public code can set it.
        /// </summary>
        public Guid ValdetorUserId { get; private set; }

        /// <summary>
        /// Role name comes through tblUser.Role, so that navigation must be loaded or this throws;
        /// the role id and user id come from tblUser.
        /// </summary>
        public static ApplicationUserDTO ConvertToDTO( ApplicationUser applicationUser, TblUser tblUser)
        {
            return new ApplicationUserDTO
            {
                DisplayName = tblUser.DisplayName,
                FirstName = applicationUser.FirstName,
                LastName = applicationUser.LastName,
                Email = applicationUser.Email,
                PhoneNumber = applicationUser.PhoneNumber,
                RoleName = tblUser.Role.Name,
                Company = applicationUser.Company,
                Disabled = tblUser.Disabled,
                RoleId = tblUser.RoleId,
                ValdetorUserId = tblUser.UserId,
            };
        }


        /// <summary>
        /// Role name and id come from the separate tblRole, and the user id comes from
        /// aspNetUser.ValdetorUserId rather than from tblUser.
        /// </summary>
        public static ApplicationUserDTO ConvertToDTO( AspNetUser aspNetUser, TblUser tblUser, TblRole tblRole)
        {
            return new ApplicationUserDTO
            {
                DisplayName = tblUser.DisplayName,
                FirstName = aspNetUser.FirstName,
                LastName = aspNetUser.LastName,
                Email = aspNetUser.Email,
                PhoneNumber = aspNetUser.PhoneNumber,
                RoleName = tblRole.Name,
                RoleId = tblRole.RoleId,
                Company = aspNetUser.Company,
                Disabled = tblUser.Disabled,
                ValdetorUserId = aspNetUser.ValdetorUserId,
            };
        }
    }
}
