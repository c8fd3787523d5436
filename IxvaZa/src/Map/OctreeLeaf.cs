using System.Collections.Generic;
using Microsoft.Xna.Framework;
using IxvaZa.Graphics;

namespace IxvaZa.Map
{
    /// <summary>
    /// A box of the octree. A leaf without children (ChildLeaves null) holds the map objects whose
    /// boxes reach into it, so an object can sit in several leaves; an inner leaf holds none.
    /// </summary>
    public class OctreeLeaf
    {
        public BoundingBox ContainerBox;
        public List<StaticInstance> ContainedObjects = new List<StaticInstance>();
        public List<OctreeLeaf> ChildLeaves;

        public OctreeLeaf(BoundingBox containerBox)
        {
            ContainerBox = containerBox;
        }
    }
}
