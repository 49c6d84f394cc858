/*
 * Creates business entities by type; T must derive from BusinessEntity.
 */
namespace Lorvomex.Detal.Common.Business.Receipt;

using Abstracts;

public interface IDomainObjectFactory
{
    T Create<T>() where T : BusinessEntity;
}
