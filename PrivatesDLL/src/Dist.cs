/*
 * A small value pair holding an entity together with a float distance, both set through its
 * constructor.
 */
using IxvaZa.Entities;
using Microsoft.Xna.Framework;
using IxvaZa.Maths;
using IxvaZa.Graphics;

namespace Privates
{
    public struct Dist
    {
        public BaseEntity Entity;
        public float Distance;
        public Dist(BaseEntity entity, float dist)
        {
            this.Entity = entity;
            this.Distance = dist;
        }
    }
}
