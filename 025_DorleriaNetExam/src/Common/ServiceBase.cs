/*
 * Fixes the repository type of the two-parameter service base to IRepository of the entity, so a
 * service names only its entity.
 */
using Dorleria.NetExam.Infrastructure.Common;


namespace Dorleria.NetExam.Infrastructure.Common
{
    [System.Diagnostics.DebuggerStepThrough]
    public abstract class ServiceBase<TEntity> : ServiceBase<IRepository<TEntity>, TEntity>, IService<IRepository<TEntity>, TEntity>
        where TEntity : class, IEntity
    {
        protected ServiceBase(IRepository<TEntity> repository, IUnitOfWork unitOfWork)
            : base(repository, unitOfWork)
        { }
    }
}
