/*
 * Contract, visible only inside its assembly, that exposes a read-only user identifier of any type
 * T.
 */
namespace BRIMEBEX.BusinessEntity
{
    interface IUser<T>
    {
        T UserUID { get; }
    }
}
