/*
 * Keeps a pool of reusable objects of type T, which must implement IReusable, so callers can take
 * and return instances instead of allocating new ones. TheStack holds the free instances and
 * TheList records every instance the pool has created, so the counts below come from those two
 * collections. Get pops a free instance and grows the pool first when it is empty and AutoIncrease
 * allows it. Free pushes an instance back and marks it disposed, which lets a second Free of the
 * same instance be caught.
 */
using System;
using System.Collections.Generic;

namespace IxvaZa.Allocation
{
    public class ReusableAllocationStore<T> where T : new() {

        /// <summary>
        /// Free instances; Get pops from here and Free pushes back onto it.
        /// </summary>
        private Stack<IReusable> TheStack = new Stack<IReusable>();
        /// <summary>
        /// Every instance created by PreCreate, whether handed out or free.
        /// </summary>
        private List<IReusable> TheList = new List<IReusable>();
        public int TotalCount { get { return TheList.Count; } }
        public int FreeCount { get { return TheStack.Count; } }
        public int UsedCount { get { return TheList.Count - TheStack.Count; } }

        public int IncreaseAmount { get; set; }
        public bool AutoIncrease { get; set; }

        public ReusableAllocationStore(int InitialAmount)
        {
            AutoIncrease = true;
            // Integer division, so 25 gives 2 and any amount under 10 gives 0; AutoIncrease stays
            // true, but growing by 0 makes Get return default(T) once the pool is empty.
            IncreaseAmount = InitialAmount / 10;
                // The probe instance is only used for the type check and is then discarded.
                T Item = new T();
                if (!(Item is IReusable))
                {
                    throw new InvalidCastException("Cannot create ReusableAllocationStore for object that does not implement IReusable");
                }

                PreCreate(InitialAmount);
        }

        public ReusableAllocationStore(int InitialAmount, int IncreaseAmount)
        {
            AutoIncrease = true;
            this.IncreaseAmount = IncreaseAmount;
            // An increase of 0 turns growth off, so an empty pool makes Get return default(T)
            // straight away.
            if (IncreaseAmount == 0)
            {
                AutoIncrease = false;
            }
            T Item = new T();
            if (!(Item is IReusable))
            {
                throw new InvalidCastException("Cannot create ReusableAllocationStore for object that does not implement IReusable");
            }

            PreCreate(InitialAmount);
        }

        public void Init(int InitialAmount, int IncreaseAmount)
        {
            Clear();
            AutoIncrease = true;
            this.IncreaseAmount = IncreaseAmount;
            if (IncreaseAmount == 0)
            {
                AutoIncrease = false;
            }
            T Item = new T();
            if (!(Item is IReusable))
            {
                throw new InvalidCastException("Cannot create ReusableAllocationStore for object that does not implement IReusable");
            }

            PreCreate(InitialAmount);
        }

        /// <summary>
        /// Unlike the two-argument overload, this keeps the current AutoIncrease and IncreaseAmount
        /// settings.
        /// </summary>
        public void Init(int InitialAmount)
        {
            Clear();
            T Item = new T();
            if (!(Item is IReusable))
            {
                throw new InvalidCastException("Cannot create ReusableAllocationStore for object that does not implement IReusable");
            }

            PreCreate(InitialAmount);
        }

        public T Get()
        {
            if (TheStack.Count == 0)
            {
                if (AutoIncrease == false)
                {
                    // default(T) is null for reference types, so callers must check the result.
                    return default(T);
                }
                PreCreate(IncreaseAmount);
                // Growth can add nothing, for example when IncreaseAmount is 0 or negative.
                if (TheStack.Count == 0)
                {
                    return default(T);
                }
            }
            IReusable ReusedObject = TheStack.Pop();
            ReusedObject.ResetForUse();
            ReusedObject.IsDisposed = false;
            return (T)ReusedObject;
        }

        public void Free(T Object)
        {
            // Rejects an instance that is already marked disposed, which catches a second Free of
            // the same instance.
            if ((Object as IReusable).IsDisposed)
            {
                throw new Exception("This object has already been disposed of! Be more careful!");
            }
            TheStack.Push(Object as IReusable);
            (Object as IReusable).IsDisposed = true;
        }

        public void Clear()
        {
            // Only drops the pool's references; instances that callers still hold are not touched.
            TheStack.Clear();
            TheList.Clear();
        }

        private void PreCreate(int AddCount)
        {
            // A count of 0 or less adds nothing.
            for (int i = 0; i < AddCount; ++i)
            {
                T Item = new T();
                if (Item is IReusable)
                {
                    TheStack.Push(Item as IReusable);
                    TheList.Add(Item as IReusable);
                    (Item as IReusable).ResetForUse();
                }
                else
                {
                    throw new InvalidCastException("Passed type does not implement IReusable");
                }
            }
        }
    }
}
