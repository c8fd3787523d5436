using IxvaZa.Collision;
using IxvaZa.Entities;
using IxvaZa.Graphics;
using Microsoft.Xna.Framework;
using Xunit;

namespace Privates.Tests
{
    /// <summary>
    /// A falling entity lands on a ground segment and walks along it; one standing on the line
    /// does not land again; a wall stops an entity moving into it.
    /// </summary>
    public class CollisionTests
    {
        static Ground Floor()
        {
            Ground ground = new Ground();
            // From (-10, 0) on the left to (10, 0) on the right.
            ground.AddSegment(new GroundSegment(10, 0, 0, -10, 0, 0, ground));
            return ground;
        }

        static BaseEntity Entity(float x, float y)
        {
            BaseEntity entity = new BaseEntity(new AnimatedInstance());
            entity.Position = new Vector2(x, y);
            entity.GroundAnchor.X = x;
            entity.GroundAnchor.Y = y;
            entity.GroundAnchor.IgnoreBounds = true;
            return entity;
        }

        [Fact]
        public void FallingEntityLandsOnTheSegmentAndWalksAlongIt()
        {
            Ground ground = Floor();
            BaseEntity entity = Entity(5, 1);

            ground.TestCollide(entity.GroundAnchor, new Vector2(0, -2));

            Assert.True(entity.GroundAnchor.Anchored);
            Assert.Same(ground, entity.GroundAnchor.ConnectedGround);
            Assert.Equal(0.75f, entity.GroundAnchor.GroundSegmentDelta, 3);
            Assert.Equal(new Vector2(5, 0), (Vector2)entity.Position);

            entity.GroundAnchor.Move(-3);
            Assert.Equal(2f, entity.Position.X, 3);
            Assert.Equal(0f, entity.Position.Y, 3);
        }

        [Fact]
        public void EntityOnTheLineFallsThrough()
        {
            Ground ground = Floor();
            BaseEntity entity = Entity(5, 0);

            ground.TestCollide(entity.GroundAnchor, new Vector2(0, -2));

            Assert.False(entity.GroundAnchor.Anchored);
        }

        [Fact]
        public void WallStopsAnEntityMovingIntoIt()
        {
            Ground wall = new Ground();
            wall.isWall = true;
            // From (2, -5) at the bottom to (2, 5) at the top: solid to the right of x = 2.
            wall.AddSegment(new GroundSegment(2, 5, 0, 2, -5, 0, wall));
            BaseEntity entity = Entity(0, 0);
            entity.MakeBoundingBox();
            Vector2 velocity = new Vector2(1.5f, 0);

            wall.TestCollide(entity, ref velocity);
            entity.Position += velocity;

            entity.MakeBoundingBox();
            Assert.True(entity.Bounds.Hi.X <= 2.001f, "right edge at " + entity.Bounds.Hi.X);
            Assert.True(entity.Bounds.Hi.X > 1.9f, "right edge at " + entity.Bounds.Hi.X);
        }
    }
}
