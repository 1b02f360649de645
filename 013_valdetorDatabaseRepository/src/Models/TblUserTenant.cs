/*
 * Pairs a user with a tenant, storing the creation time and navigation properties to both sides.
 */
using System;

namespace valdetor.DatabaseRepository.Models
{
    public class TblUserTenant
    {
        public Guid UserId { get; set; }

        public Guid TenantId { get; set; }

        public DateTime CreatedDate { get; set; }

        public virtual TblTenant Tenant { get; set; }

        public virtual TblUser User { get; set; }

        public TblUserTenant()
        {

        }
    }
}
