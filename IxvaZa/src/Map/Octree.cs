using System;
using System.Collections.Generic;
using KiloWatt.Base.Physics;
using Microsoft.Xna.Framework;
using IxvaZa.Collision;
using IxvaZa.Entities;
using IxvaZa.Graphics;

namespace IxvaZa.Map
{
    /// <summary>
    /// Sorts the map's tile objects into boxes so that drawing and collision only look at the
    /// objects near the camera or the mover. The root always has children once objects are
    /// distributed (BaseEntity searches from Octree.ChildLeaves).
    /// </summary>
    public class Octree : OctreeLeaf
    {
        /// <summary>
        /// A leaf with more objects than this is split in eight, down to MaxDepth levels.
        /// </summary>
        private const int MaxObjects = 8;
        private const int MaxDepth = 5;

        public Octree()
            : base(new BoundingBox())
        {
        }

        /// <summary>
        /// Builds the tree around the objects. An object's box covers its model and its grounds
        /// and walls.
        /// </summary>
        public void Distribute(ref List<StaticInstance> objects)
        {
            ChildLeaves = null;
            ContainedObjects.Clear();
            if (objects.Count == 0)
                return;
            AABB box = ObjectBounds(objects[0]);
            foreach (StaticInstance instance in objects)
            {
                box.Include(ObjectBounds(instance).Lo);
                box.Include(ObjectBounds(instance).Hi);
            }
            ContainerBox = new BoundingBox(box.Lo - Vector3.One, box.Hi + Vector3.One);
            Split(this, new List<StaticInstance>(objects), 1);
        }

        private static void Split(OctreeLeaf leaf, List<StaticInstance> objects, int depth)
        {
            if (depth > 1 && (objects.Count <= MaxObjects || depth > MaxDepth))
            {
                leaf.ContainedObjects = objects;
                foreach (StaticInstance instance in objects)
                    instance.FinalLeaf = leaf;
                return;
            }
            leaf.ChildLeaves = new List<OctreeLeaf>();
            Vector3 min = leaf.ContainerBox.Min;
            Vector3 half = (leaf.ContainerBox.Max - min) / 2f;
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = min + new Vector3((i & 1) * half.X, ((i >> 1) & 1) * half.Y, ((i >> 2) & 1) * half.Z);
                OctreeLeaf child = new OctreeLeaf(new BoundingBox(corner, corner + half));
                List<StaticInstance> inside = objects.FindAll(instance => ObjectBox(instance).Intersects(child.ContainerBox));
                if (inside.Count == 0)
                    continue;
                leaf.ChildLeaves.Add(child);
                Split(child, inside, depth + 1);
            }
        }

        private static BoundingBox ObjectBox(StaticInstance instance)
        {
            AABB box = ObjectBounds(instance);
            return new BoundingBox(box.Lo, box.Hi);
        }

        private static AABB ObjectBounds(StaticInstance instance)
        {
            AABB box = new AABB(instance.BoundingBox.Min, instance.BoundingBox.Max);
            foreach (Ground ground in instance.Ground)
            {
                box.Include(ground.Bounds.Lo);
                box.Include(ground.Bounds.Hi);
            }
            foreach (Ground wall in instance.Walls)
            {
                box.Include(wall.Bounds.Lo);
                box.Include(wall.Bounds.Hi);
            }
            return box;
        }

        /// <summary>
        /// The objects of every leaf the box reaches into, each once.
        /// </summary>
        private List<StaticInstance> ObjectsIn(BoundingBox box)
        {
            List<StaticInstance> found = new List<StaticInstance>();
            Collect(this, leafBox => leafBox.Intersects(box), found);
            return found;
        }

        private static void Collect(OctreeLeaf leaf, Predicate<BoundingBox> reaches, List<StaticInstance> found)
        {
            if (!reaches(leaf.ContainerBox))
                return;
            foreach (StaticInstance instance in leaf.ContainedObjects)
                if (!found.Contains(instance))
                    found.Add(instance);
            if (leaf.ChildLeaves != null)
                foreach (OctreeLeaf child in leaf.ChildLeaves)
                    Collect(child, reaches, found);
        }

        /// <summary>
        /// The box around a move, over all depths.
        /// </summary>
        private static BoundingBox MoveBox(Vector2 start, Vector2 end)
        {
            AABB box = new AABB(new Vector3(start, -1000f), new Vector3(end, 1000f));
            return new BoundingBox(box.Lo, box.Hi);
        }

        /// <summary>
        /// Draws the objects inside the camera's view.
        /// </summary>
        public void DrawVisible(GameTime time, Camera camera)
        {
            List<StaticInstance> found = new List<StaticInstance>();
            Collect(this, leafBox => camera.BoundingFrustum.Intersects(leafBox), found);
            foreach (StaticInstance instance in found)
            {
                if (camera.BoundingFrustum.Contains(instance.BoundingBox) != ContainmentType.Disjoint)
                    instance.Draw(time);
            }
        }

        /// <summary>
        /// Lets the nearby grounds land the falling anchor (Ground.TestCollide).
        /// </summary>
        public void CollideGround(GroundAnchor anchor, Vector2 velocity)
        {
            Vector2 start = new Vector2(anchor.X, anchor.Y);
            foreach (StaticInstance instance in ObjectsIn(MoveBox(start, start + velocity)))
                foreach (Ground ground in instance.Ground)
                    ground.TestCollide(anchor, velocity);
        }

        /// <summary>
        /// The fraction of the way from start to end at which the line first meets a ground; 1
        /// when it meets none.
        /// </summary>
        public float CollideGround(Vector2 start, Vector2 end)
        {
            float ratio = 1f;
            foreach (StaticInstance instance in ObjectsIn(MoveBox(start, end)))
                foreach (Ground ground in instance.Ground)
                    ratio = Math.Min(ratio, ground.TestCollide(start, end));
            return ratio;
        }

        /// <summary>
        /// As CollideGround, against the walls.
        /// </summary>
        public float CollideWall(Vector2 start, Vector2 end)
        {
            float ratio = 1f;
            foreach (StaticInstance instance in ObjectsIn(MoveBox(start, end)))
                foreach (Ground wall in instance.Walls)
                    ratio = Math.Min(ratio, wall.TestCollide(start, end));
            return ratio;
        }

        /// <summary>
        /// Pushes the entity out of the nearby walls (Ground.TestCollide).
        /// </summary>
        public void CollideWall(BaseEntity entity, ref Vector2 velocity)
        {
            AABB box = entity.Bounds;
            box.Include(entity.Bounds.Lo + new Vector3(velocity, 0f));
            box.Include(entity.Bounds.Hi + new Vector3(velocity, 0f));
            foreach (StaticInstance instance in ObjectsIn(new BoundingBox(box.Lo, box.Hi)))
                foreach (Ground wall in instance.Walls)
                    wall.TestCollide(entity, ref velocity);
        }
    }
}
