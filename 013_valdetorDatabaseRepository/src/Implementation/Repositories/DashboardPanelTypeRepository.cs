/*
 * Permissioned repository over dashboard panel type rows, adding nothing beyond the base class
 * constructor.
 */
using valdetor.DatabaseRepository.Models;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    public class DashboardPanelTypeRepository : RepositoryPermissioned<TblDashboardPanelType>
    {
        public DashboardPanelTypeRepository(ValdetorContext context, PermissionProfile permissions) : base(context, permissions) { }
    }
}
