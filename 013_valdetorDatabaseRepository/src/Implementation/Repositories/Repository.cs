/*
 * Generic repository over the context's Set<TEntity> for any entity class. Add, Remove and
 * RemoveRange save straight away. AddRange only stages entities in the context until some later
 * SaveChanges runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using valdetor.DatabaseRepository.Models;
using valdetor.DatabaseRepository.Repositories;
using Microsoft.EntityFrameworkCore;
using valdetor.SuperLogging;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    public class Repository<TEntity> : IRepository<TEntity> where TEntity : class
    {
        protected readonly ValdetorContext Context;

        public Repository(ValdetorContext context)
        {
            Context = context;
        }

        public TEntity Get(int id)
        {
            // Find checks entities already tracked before it queries the database, and returns
            // null when the key is absent.
            return Context.Set<TEntity>().Find(id);
        }

        public IEnumerable<TEntity> GetAll()
        {
            return Context.Set<TEntity>().ToList();
        }

        public IEnumerable<TEntity> Find(Expression<Func<TEntity, bool>> predicate)
        {
            // Returns a deferred query that runs only when enumerated, so the context must still
            // be alive at that point.
            return Context.Set<TEntity>().Where(predicate);
        }

        public TEntity SingleOrDefault(Expression<Func<TEntity, bool>> predicate)
        {
            // Throws if more than one row matches, and returns null if none does.
            return Context.Set<TEntity>().SingleOrDefault(predicate);
        }

        public virtual void Add(TEntity entity)
        {
            try
            {
                Context.Set<TEntity>().Add(entity);
                Context.SaveChanges();

            } catch (Exception ex)
            {
                // Logs the repository type, the method and the entity type, then rethrows with the
                // original stack.
                Log.Error(ex, $"{ this.GetType().Name}::{ System.Reflection.MethodBase.GetCurrentMethod() }. exception while creating an object of '{entity.GetType().FullName}'");
                throw;
            }
        }

        public void AddRange(IEnumerable<TEntity> entities)
        {
            // These entities are only tracked; they are written by the next SaveChanges on this
            // context, for example the one inside Add or Remove.
            Context.Set<TEntity>().AddRange(entities);
        }

        public void Remove(TEntity entity)
        {
            Context.Set<TEntity>().Remove(entity);
            Context.SaveChanges();
        }

        public void RemoveRange(IEnumerable<TEntity> entities)
        {
            Context.Set<TEntity>().RemoveRange(entities);
            Context.SaveChanges();
        }
    }
}
