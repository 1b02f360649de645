/*
 * Role repository that adds role lookups by normalized name or id on top of the generic
 * repository, plus named role id constants.
 */
using System.Linq;
using valdetor.DatabaseRepository.Models;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    public class RoleRepository : Repository<TblRole>
    {
        public const int NoRoleId = 0;
        public const int UserRoleId = 1;
        public const int AnalystRoleId = 3;
        public const int ITAdminRoleId = 4;
        public const int AdministratorRoleId = 5;
        public const int ChatUser = 9;
        public const int TenantAdmin = 10;
        public const int Developer = 11;
        public const int Owner = 12;

        public RoleRepository(ValdetorContext context) : base(context)
        {
        }

        public TblRole Get(string name)
        {
            // The name is compared exactly as passed, with no normalization here, and null comes
            // back when nothing matches.
            return Context.TblRoles.FirstOrDefault(x => x.NormalizedName == name);
        }

        public TblRole GetById(int id)
        {
            // Unlike the inherited Get(int), this always queries the database rather than looking
            // at tracked entities first.
            return Context.TblRoles.FirstOrDefault(x => x.RoleId == id);
        }
    }
}
