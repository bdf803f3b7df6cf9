/*
 * Delegate signatures for change notices: removed items come as a sequence, added ones as a start
 * index and count, and property changes carry the old and new values.
 */
using System.Collections.Generic;

namespace BRIMEBEX.BusinessEntity
{
    public delegate void RemovedEntitiesDelegate<T>(IEnumerable<T> collection);

    public delegate void ClearingCollectionDelegate();

    public delegate void AddedEntitiesDelegate(int index, int count);

    public delegate void PropertyChangedDelegate(string propertyName, object oldValue, object newValue);
}
