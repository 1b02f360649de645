/*
 * Base type that keeps a context and a permission profile for derived repositories.
 */
using System;
using valdetor.DatabaseRepository.Models;
using valdetor.DatabaseRepository.Repositories;
using valdetor.SuperLogging;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    public class RepositoryPermissioned<TEntity> : IRepositoryPermissioned<TEntity> where TEntity : class
    {
        protected readonly ValdetorContext Context;
        protected readonly PermissionProfile Permissions;

        public RepositoryPermissioned(ValdetorContext context, PermissionProfile permissions)
        {

            if (context == null)
            {
                // A null context fails at construction, while permissions is stored as given
                // without any check.
                throw new ArgumentNullException("context");
            }

            Context = context;
            Permissions = permissions;
        }
    }
}
