/*
 * Generic repository for one entity type over an Entity Framework 6 DbContext. It wraps the
 * context's DbSet for queries, key and criteria lookups, and change tracking. No method here calls
 * SaveChanges, so Insert, Delete, Remove and Update only mark entities in the context until the
 * caller saves. Criteria lookups check entities already tracked in memory before querying the
 * database. Disposing the repository also disposes the context passed to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Threading.Tasks;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Data.Entity.Infrastructure;

namespace EvmeDex.Platform.Database.Repository
{
    public class Repository<TEntity> : IRepository<TEntity> where TEntity : class
    {
        private DbContext _context;
        private DbSet<TEntity> _dbSet;
        private readonly bool _isDataBaseInstalled;
        private bool _disposed;

        public Repository(DbContext context)
        {
            _context = context;
            _dbSet = context.Set<TEntity>();
            // Checked once at construction and cached, so IsDataBaseInstalled returns this stored
            // value rather than checking again.
            _isDataBaseInstalled = Database.IsLocalDBInstalled();
        }

        public DbContext Context { get { return _context; } }

        public bool IsDataBaseInstalled() => _isDataBaseInstalled;

        /// <summary>
        /// Builds a query that does not run until it is enumerated. The filter is applied first,
        /// then each include path, then the ordering. For example, Get(x =&gt; x.Active, q =&gt;
        /// q.OrderBy(x =&gt; x.Name), new[] { "Items" }) returns active rows with Items loaded,
        /// sorted by Name.
        /// </summary>
        public virtual IQueryable<TEntity> Get(
            Expression<Func<TEntity, bool>> filter = null,
            Func<IQueryable<TEntity>, IOrderedQueryable<TEntity>> orderBy = null,
            IEnumerable<string> includeProperties = null)
        {
            IQueryable<TEntity> query = _dbSet;

            if (filter != null)
            {
                query = query.Where(filter);
            }

            if (includeProperties != null)
            {
                foreach (var property in includeProperties)
                {
                    query = query.Include(property);
                }
            }

            if (orderBy != null)
            {
                return orderBy(query);
            }
            else
            {
                return query;
            }
        }

        public Task<TEntity> SingleOrDefaultAsync() => SingleOrDefaultAsync(null, CancellationToken.None);
        public Task<TEntity> SingleOrDefaultAsync(CancellationToken cancellation) => SingleOrDefaultAsync(null, cancellation);
        public Task<TEntity> SingleOrDefaultAsync(Expression<Func<TEntity, bool>> predicate) => SingleOrDefaultAsync(predicate, CancellationToken.None);
        /// <summary>
        /// With a null predicate, the whole set is tested. The result is the only row, or null if
        /// the table is empty, and the call throws if there is more than one row.
        /// </summary>
        public virtual Task<TEntity> SingleOrDefaultAsync(Expression<Func<TEntity, bool>> predicate, CancellationToken cancellation)
        {
            if (predicate == null)
                return _dbSet.SingleOrDefaultAsync(cancellation);
            else 
                return _dbSet.SingleOrDefaultAsync(predicate, cancellation);
        }

        public Task<TEntity> FirstOrDefaultAsync() => FirstOrDefaultAsync(null, Enumerable.Empty<string>(), CancellationToken.None);
        public Task<TEntity> FirstOrDefaultAsync(CancellationToken cancellation) => FirstOrDefaultAsync(null, Enumerable.Empty<string>(), cancellation);
        public Task<TEntity> FirstOrDefaultAsync(Expression<Func<TEntity, bool>> predicate) => FirstOrDefaultAsync(predicate, Enumerable.Empty<string>(), CancellationToken.None);
        public virtual Task<TEntity> FirstOrDefaultAsync(Expression<Func<TEntity, bool>> predicate, CancellationToken cancellation) => FirstOrDefaultAsync(predicate, Enumerable.Empty<string>(), cancellation);
        /// <summary>
        /// includedProperties must not be null, because the foreach would throw. The shorter
        /// overloads pass an empty sequence instead.
        /// </summary>
        public virtual Task<TEntity> FirstOrDefaultAsync(Expression<Func<TEntity, bool>> predicate, IEnumerable<string> includedProperties, CancellationToken cancellation)
        {
            IQueryable<TEntity> query = _dbSet;
            foreach(var property in includedProperties)
            {
                query = query.Include(property);
            }

            if (predicate == null)
                return query.FirstOrDefaultAsync(cancellation);
            else
                return query.FirstOrDefaultAsync(predicate, cancellation);
        }

        public virtual async Task<TEntity> GetByIdAsync(object id)
        {
            // FindAsync returns a tracked entity with this key if there is one, otherwise it
            // queries by primary key. It returns null if nothing matches.
            return await _dbSet.FindAsync(id);
        }

        public virtual TEntity FindByCriteria(Expression<Func<TEntity, bool>> filter)
        {
            // The compiled filter runs in memory over Local, which includes Added entities that
            // are not yet saved. If nothing matches there, the same expression is translated to
            // SQL. Either SingleOrDefault throws if more than one entity matches.
            TEntity entity = _dbSet.Local.SingleOrDefault(filter.Compile());
            if (entity != null) return entity;
            else return _dbSet.SingleOrDefault(filter);
        }
        public virtual Task<TEntity> FindByCriteriaAsync(Expression<Func<TEntity, bool>> filter)
            => FindByCriteriaAsync(filter, CancellationToken.None);
        public virtual async Task<TEntity> FindByCriteriaAsync(Expression<Func<TEntity, bool>> filter, CancellationToken cancellation)
        {
            TEntity entity = _dbSet.Local.SingleOrDefault(filter.Compile());
            if (entity != null) return entity;
            else return await _dbSet.SingleOrDefaultAsync(filter, cancellation);
        }

        public virtual void Insert(TEntity entity)
        {
            _dbSet.Add(entity);
            _context.Entry(entity).State = System.Data.Entity.EntityState.Added;
        }

        public virtual void Insert(IEnumerable<TEntity> entities)
        {
            // Each entity is marked Added. Nothing is written until the context saves.
            _dbSet.AddRange(entities);
        }

        public virtual void Delete(object id)
        {
            // Find checks tracked entities first, so an entity already loaded is removed without
            // another query.
            TEntity entityToDelete = _dbSet.Find(id);
            Delete(entityToDelete);
        }

        public virtual void Delete(TEntity entityToDelete)
        {
            // EF's Remove needs a tracked entity. A detached instance, such as one built from only
            // a key, is attached first so that Remove marks it Deleted.
            if (_context.Entry(entityToDelete).State == System.Data.Entity.EntityState.Detached)
            {
                _dbSet.Attach(entityToDelete);
            }
            _dbSet.Remove(entityToDelete);
        }

        /// <summary>
        /// There is no attach step here, so callers must pass entities the context already tracks.
        /// </summary>
        public virtual void Remove(TEntity entityToDelete)
        {
            _dbSet.Remove(entityToDelete);
        }

        public virtual void Delete(IEnumerable<TEntity> entitiesToDelete)
        {
            // The Where is lazy, so entitiesToDelete is enumerated here and again by RemoveRange.
            // It must therefore be a sequence that can be enumerated twice.
            foreach (TEntity et in entitiesToDelete.Where(et => _context.Entry(et).State == EntityState.Detached))
            {
                _dbSet.Attach(et);
            }
            _dbSet.RemoveRange(entitiesToDelete);
        }

        public virtual void Remove(IEnumerable<TEntity> entitiesToDelete)
        {
            _dbSet.RemoveRange(entitiesToDelete);
        }

        public virtual void Update(TEntity entityToUpdate)
        {
            var entry = _context.Entry(entityToUpdate);
            // entry reads the live state, so after Attach it reports Unchanged.
            if (entry.State == EntityState.Detached) _dbSet.Attach(entityToUpdate);
            // Added entities keep their state so that a pending insert is not turned into an
            // update. Unchanged entities become Modified, which marks every property for update.
            if (entry.State != EntityState.Modified && entry.State != EntityState.Added)
                entry.State = EntityState.Modified;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                if (disposing)
                {
                    _context.Dispose();
                }
            }
            // Set even when disposing is false. The context is disposed at most once, and only on
            // the Dispose(true) path.
            this._disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
