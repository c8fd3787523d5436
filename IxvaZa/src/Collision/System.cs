using System;
using System.Security.Permissions;
using KiloWatt.Base.Physics;
using Microsoft.Xna.Framework;
using IxvaZa.Entities;
using IxvaZa.Maths;

namespace IxvaZa.Collision
{
    /// <summary>
    /// Separating-axis collision between entity boxes and ground segments.
    /// </summary>
    public class System
    {

        public struct PolygonCollisionResult
        {
            public bool WillIntersect;
            public bool Intersect;
            public Vector2 MinimumTranslationVector;
        }

        public struct EntityCollisionResult
        {
            public BaseEntity EntityA;
            public BaseEntity EntityB;
            public bool WillIntersect;
            public bool Intersect;
            public Vector2 MinimumTranslationVector;
        }

        public struct EntityWallCollisionResult
        {
            public BaseEntity EntityA;
            public Ground Wall;
            public bool WillIntersect;
            public bool Intersect;
            public Vector2 MinimumTranslationVector;
        }

        public static void EntityWallCollision(BaseEntity entity, Ground Wall, Vector2 velocity)
        {
            // A tagged wall only collides with entities that carry the same tag.
            if (!string.IsNullOrEmpty(Wall.Tag) && !entity.TagList.Contains(Wall.Tag))
            {
                return;
            }
            AABB entBounds = entity.Bounds;

            // Bounds is swept by the velocity for broad-phase overlap tests, while entBounds
            // tracks the pushed-out box.
            AABB bounds = entity.Bounds;
            bounds.Lo = bounds.Lo + new Vector3(velocity, 0);
            bounds.Hi = bounds.Hi + new Vector3(velocity, 0);
            if (bounds.Overlaps(Wall.Bounds))
            {
                foreach (GroundSegment seg in Wall.Segments)
                {
                    if (seg.Bounds.Overlaps(bounds))
                    {
                        // Each push moves entBounds, so later segments are tested against the
                        // already corrected position.
                        PolygonCollisionResult r = PolygonCollision(new Polygon(entBounds), new Polygon(seg), velocity);
                        if (r.WillIntersect && r.MinimumTranslationVector != Vector2.Zero)
                        {
                            entBounds.Translate(new Vector3(r.MinimumTranslationVector, 0));
                            entity.Position += r.MinimumTranslationVector;
                            entity.Bounds.Translate(new Vector3(r.MinimumTranslationVector, 0));
                            // Each push keeps 95% of the velocity.
                            entity.Velocity = entity.Velocity*.95f;
                            entity.CollisionMove += r.MinimumTranslationVector;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tests every edge normal of both polygons; a projection gap on any axis means no contact.
        /// The shallowest overlap gives the push-out vector.
        /// </summary>
        public static PolygonCollisionResult PolygonCollision(Polygon polygonA, Polygon polygonB, Vector2 velocity)
        {
            PolygonCollisionResult result = new PolygonCollisionResult();
            result.Intersect = true;
            result.WillIntersect = true;

            int edgeCountA = polygonA.Edges.Count;
            int edgeCountB = polygonB.Edges.Count;
            float minIntervalDistance = float.PositiveInfinity;
            Vector2 translationAxis = new Vector2();
            Vector2 edge;

            // Loop through all the edges of both polygons
            for (int edgeIndex = 0; edgeIndex < edgeCountA + edgeCountB; edgeIndex++)
            {
                if (edgeIndex < edgeCountA)
                {
                    edge = polygonA.Edges[edgeIndex];
                }
                else
                {
                    edge = polygonB.Edges[edgeIndex - edgeCountA];
                }

                // ===== 1. Find if the polygons are currently intersecting =====

                // Find the axis perpendicular to the current edge
                Vector2 axis = new Vector2(-edge.Y, edge.X);
                axis.Normalize();

                // Find the projection of the polygon on the current axis
                float minA = 0;
                float minB = 0;
                float maxA = 0;
                float maxB = 0;
                ProjectPolygon(axis, polygonA, ref minA, ref maxA);
                ProjectPolygon(axis, polygonB, ref minB, ref maxB);

                // Check if the polygon projections are currentlty intersecting
                if (IntervalDistance(minA, maxA, minB, maxB) > 0)
                    result.Intersect = false;

                // ===== 2. Now find if the polygons *will* intersect =====

                // Project the velocity on the current axis
                float velocityProjection = Vector2.Dot(axis, velocity);

                // Get the projection of polygon A during the movement
                if (velocityProjection < 0)
                {
                    minA += velocityProjection;
                }
                else
                {
                    maxA += velocityProjection;
                }

                // Do the same test as above for the new projection
                float intervalDistance = IntervalDistance(minA, maxA, minB, maxB);
                if (intervalDistance > 0) result.WillIntersect = false;

                // If the polygons are not intersecting and won't intersect, exit the loop
                if (!result.Intersect && !result.WillIntersect) break;

                // Check if the current interval distance is the minimum one. If so store
                // the interval distance and the current distance.
                // This will be used to calculate the minimum translation vector
                intervalDistance = Math.Abs(intervalDistance);
                // Uses the absolute distance, so an axis separated by a gap can still be chosen if
                // it is the smallest.
                if (intervalDistance < minIntervalDistance)
                {
                    minIntervalDistance = intervalDistance;
                    translationAxis = axis;

                    // Flips the axis to point from B toward A so the vector pushes A away from B.
                    Vector2 d = polygonA.Center - polygonB.Center;
                    if (Vector2.Dot(d, translationAxis) < 0)
                        translationAxis = -translationAxis;
                }
            }

            // The minimum translation vector
            // can be used to push the polygons appart.
            if (result.WillIntersect)
            {
                result.MinimumTranslationVector = translationAxis*minIntervalDistance;
            }
            return result;
        }

        /// <summary>
        /// Negative when the intervals overlap, positive for a gap: [0,2] and [1,3] give -1.
        /// </summary>
        public static float IntervalDistance(float minA, float maxA, float minB, float maxB)
        {
            if (minA < minB)
            {
                return minB - maxA;
            }
            else
            {
                return minA - maxB;
            }
        }

        public static void ProjectPolygon(Vector2 axis, Polygon polygon, ref float min, ref float max)
        {
            // To project a point on an axis use the dot product
            float dotProduct = Vector2.Dot(axis, polygon.Points[0]);
            min = dotProduct;
            max = dotProduct;
            // Restarts at index 0, which repeats the first point harmlessly.
            for (int i = 0; i < polygon.Points.Count; i++)
            {
                dotProduct = Vector2.Dot(polygon.Points[i], axis);
                if (dotProduct < min)
                {
                    min = dotProduct;
                }
                else
                {
                    if (dotProduct > max)
                    {
                        max = dotProduct;
                    }
                }
            }
        }
    }
}
