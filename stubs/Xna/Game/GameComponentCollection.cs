// Stand-in for XNA Framework 3.1: the game's components, in the order they were added.
using System;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework
{
    public sealed class GameComponentCollection : Collection<IGameComponent>
    {
        // Told of every component that comes in or goes out, so the game can initialise it.
        internal Action<IGameComponent> Added;
        internal Action<IGameComponent> Removed;

        protected override void InsertItem(int index, IGameComponent item)
        {
            base.InsertItem(index, item);
            if (Added != null)
            {
                Added(item);
            }
        }

        protected override void RemoveItem(int index)
        {
            IGameComponent item = this[index];
            base.RemoveItem(index);
            if (Removed != null)
            {
                Removed(item);
            }
        }

        protected override void SetItem(int index, IGameComponent item)
        {
            RemoveItem(index);
            InsertItem(index, item);
        }

        protected override void ClearItems()
        {
            while (Count > 0)
            {
                RemoveItem(Count - 1);
            }
        }
    }
}
