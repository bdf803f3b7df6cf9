/*
 * Wraps a List<T> so that listeners hear when items are added, removed or cleared. It does this by
 * hiding the list's mutating methods with versions that call the base method and then raise an
 * event. Additions report a start index and a count, removals report a new list of the removed
 * items, and Clear raises one event before and one after. EventsEnabled is checked on each call,
 * so DisableEvents lets a batch of changes run silently. Because these methods hide rather than
 * override, calls made through a List<T> or interface reference run the base methods and raise no
 * events.
 */
using System;
using System.Collections.Generic;

namespace BRIMEBEX.BusinessEntity
{
    public class EventedList<T>
        :List<T>
    {
        #region "Events"
        public event AddedEntitiesDelegate AddedEntities;
        public event RemovedEntitiesDelegate<T> RemovedEntities;
        public event ClearingCollectionDelegate BeforeClear;
        public event ClearingCollectionDelegate AfterClear;
        #endregion

        #region "Properties"
        /// <summary>
        /// Starts true, so a new list raises events until DisableEvents is called.
        /// </summary>
        bool _eventsEnabled=true;

        public bool EventsEnabled
        {
            get { return _eventsEnabled; }
            set { _eventsEnabled = value; }
        }
        #endregion
        
        #region "Constructros"
        public EventedList()
        {

        }
        #endregion
        #region "Methods"
        public void DisableEvents()
        {
            EventsEnabled = false;
        }

        public void EnableEvents()
        {
            EventsEnabled = true;
        }

        public new void Add(T item)
        {
            base.Add(item);

            // After the append, Count - 1 is the new item's index: appending to a 3-item list
            // raises (3, 1).
            if (EventsEnabled && AddedEntities != null)
                AddedEntities(Count - 1, 1);
        }

        public new void AddRange(IEnumerable<T> collection)
        {
            // The count before the add is the index of the first new item: 2 existing items plus a
            // 3-item collection raise (2, 3), and an empty collection still raises (2, 0).
            int firstIndexAdded = Count;
            base.AddRange(collection);
            int itemsCount = Count - firstIndexAdded;

            if (EventsEnabled && AddedEntities != null)
                AddedEntities(firstIndexAdded, itemsCount);
        }

        public new void Insert(int index, T item)
        {
            base.Insert(index, item);

            if (EventsEnabled && AddedEntities != null)
                AddedEntities(index, 1);
        }

        public new void InsertRange(int index, IEnumerable<T> collection)
        {
            int countBeforeInsert = Count;
            base.InsertRange(index, collection);

            // The growth in Count gives how many items were inserted, since the collection may be
            // any enumerable.
            int itemsCount = Count - countBeforeInsert;

            if (EventsEnabled && AddedEntities != null)
                AddedEntities(index, itemsCount);
        }

        public new bool Remove(T item)
        {
            bool retVal = base.Remove(item);
            if (EventsEnabled)
            {
                // Fires only when an item was actually found and removed; the reported list holds
                // the argument that was passed in.
                if (retVal && RemovedEntities != null)
                {
                    List<T> itemRemoved = new List<T>();
                    itemRemoved.Add(item);

                    RemovedEntities(itemRemoved);
                }
            }

            return retVal;
        }

        public new void RemoveAt(int index)
        {
            if (EventsEnabled && RemovedEntities != null)
            {
                List<T> itemRemoved = new List<T>();
                // The item is read before removal, because afterwards that index holds the next
                // item; a bad index throws here before anything changes.
                itemRemoved.Add(this[index]);

                base.RemoveAt(index);

                RemovedEntities(itemRemoved);
            }
            else
                base.RemoveAt(index);
        }

        public new int RemoveAll(Predicate<T> match)
        {
            if (EventsEnabled && RemovedEntities != null)
            {
                // FindAll runs first with the same predicate to capture the doomed items; the
                // event still fires, with an empty list, when nothing matched.
                List<T> itemRemoved = base.FindAll(match);
                int retVal = base.RemoveAll(match);

                RemovedEntities(itemRemoved);

                return retVal;
            }

            return base.RemoveAll(match);
        }

        public new void RemoveRange(int index, int count)
        {
            if (EventsEnabled && RemovedEntities != null)
            {
                List<T> itemRemoved = new List<T>();
                // Copies positions index through index + count - 1 before they go; index 1 with
                // count 2 reports items 1 and 2.
                for (int i = index; i < index + count; i++)
                {
                    itemRemoved.Add(this[i]);
                }

                base.RemoveRange(index, count);

                RemovedEntities(itemRemoved);
            }
            else
                base.RemoveRange(index, count);
        }

        public new void Clear()
        {
            // BeforeClear runs while the items are still present; AfterClear runs once the list is
            // empty.
            if (EventsEnabled && BeforeClear != null)
                BeforeClear();

            base.Clear();

            if (EventsEnabled && AfterClear != null)
                AfterClear();
        }
        #endregion

    }
}
