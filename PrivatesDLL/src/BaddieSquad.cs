/*
 * Holds one leader and an ordered list of subordinates. Update promotes the first subordinate
 * whenever the leader is null or not shootable. Remove drops an entity from the squad, and IndexOf
 * and TrailIndexOf give a subordinate's place in the list and a running trail offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxvaZa.Entities;
using IxvaZa.Map;

namespace Privates
{
    public class BaddieSquad
    {
        public BaseGameEntity Leader;
        public List<BaseGameEntity> Subordinates = new List<BaseGameEntity>();
        public decimal StartSubCount = 0;

        /// <summary>
        /// Static, so every squad shares this list; it is emptied after each use.
        /// </summary>
        static List<BaseGameEntity> removeList = new List<BaseGameEntity>();

        public void Update()
        {
            if (Leader == null || !Leader.IsShootable)
            {
                if (Subordinates.Count > 0)
                {
                    // The front subordinate becomes leader and leaves the list, so the others move
                    // up one place.
                    Leader = Subordinates[0];
                    Subordinates.Remove(Leader);
                }
            }
        }

        public void Remove(BaseGameEntity enemy)
        {
            if (enemy == Leader)
            {
                // The leader is only cleared here; the next Update call promotes a replacement.
                Leader = null;
                foreach (BaseGameEntity b in this.Subordinates)
                {
                    b.baddieSquad.Leader = null;
                }
                
            }
            else if (this.Subordinates.Contains(enemy))
            {
                this.Subordinates.Remove(enemy);
                foreach (BaseGameEntity b in this.Subordinates)
                {
                    if (b != enemy)
                    {
                        removeList.Add(enemy);
                    }
                }
                foreach (BaseGameEntity b in removeList)
                {
                    b.baddieSquad.Subordinates.Remove(b);
                }
                removeList.Clear();
            }
        }

        public int IndexOf(BaseGameEntity baddie)
        {
            for (int i = 0; i != Subordinates.Count; i++)
            {
                if (Subordinates[i] == baddie)
                    return i;
            }
            // A baddie not in the list gets 0, the same result as the first subordinate.
            return 0;
        }

        public int TrailIndexOf(BaseGameEntity baddie)
        {
            // Offsets start at 20 and add each subordinate's TrailIndex up to and including
            // baddie: values 5 and 7 with baddie second give 32; a missing baddie gets 20 plus all
            // values.
            int TrailIndex = 20;
            for (int i = 0; i != Subordinates.Count; i++)
            {
                TrailIndex += Subordinates[i].TrailIndex;
                if (Subordinates[i] == baddie)
                    return TrailIndex;
            }
            return TrailIndex;
        }
    }
}
