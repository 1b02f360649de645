/*
 * Generic repository contract for one entity class: lookup by int id, listing, predicate queries,
 * and adding or removing one entity or many.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace valdetor.DatabaseRepository.Repositories
{
	public interface IRepository<TEntity> where TEntity : class
	{
		TEntity Get( int id );
		IEnumerable<TEntity> GetAll();
		IEnumerable<TEntity> Find( Expression<Func<TEntity, bool>> predicate );
		TEntity SingleOrDefault( Expression<Func<TEntity, bool>> predicate );
		void Add( TEntity entity );
		void AddRange( IEnumerable<TEntity> entities );
		void Remove( TEntity entity );
		void RemoveRange( IEnumerable<TEntity> entities );
	}
}
