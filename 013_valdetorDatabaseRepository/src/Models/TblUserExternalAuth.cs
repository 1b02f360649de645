/*
 * Links a user within a tenant to an identity at an external provider, with creation time,
 * free-form metadata text and navigation properties to both the tenant and the user.
 */
using System;

namespace valdetor.DatabaseRepository.Models
{
    public class TblUserExternalAuth
    {
        public Guid UserExternalAuthId { get; set; }

        public Guid UserId { get; set; }

        public Guid TenantId { get; set; }

        public string ExternalProvider { get; set; }

        public string ExternalUserId { get; set; }

        public string ExternalEmail { get; set; }

        public DateTime DateCreated { get; set; }

        public string Metadata { get; set; }

        /// <summary>
        /// Navigation properties are virtual so a subclass can override them.
        /// </summary>
        public virtual TblTenant Tenant { get; set; }

        public virtual TblUser User { get; set; }

        public TblUserExternalAuth()
        {
        }
    }
}
