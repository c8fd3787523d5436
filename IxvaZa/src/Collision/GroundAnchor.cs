/*
 * Keeps an entity attached to a Ground made of straight segments and slides it along them. Move
 * turns a signed distance into a segment index plus a 0 to 1 fraction along that segment. Leftover
 * distance spills into the next or previous segment. At the end of the ground's segment list, Move
 * crosses into the Left or Right ground if it is not a wall, and otherwise stops and calls the
 * entity's OnEndGround. After each step inside a segment, MoveTo writes the interpolated point to
 * the entity, derives its tilt angles from the segment's endpoints and copies the result back into
 * X, Y and Depth, which the wall checks and CreateBounds then read.
 */
namespace IxvaZa.Collision
{
    #region Using Statements

    using global::System;
    using global::KiloWatt.Base.Physics;

    using global::Microsoft.Xna.Framework;
    using IxvaZa.Entities;
    using IxvaZa.Maths;

    #endregion Using Statements

    public class GroundAnchor
    {
        public bool Anchored;
        /// <summary>
        /// Milliseconds added up by Update while Anchored is false; any Update while anchored
        /// resets it to 0.
        /// </summary>
        public float TimeSinceAnchored;

        public float X;
        public float Y;

        public BaseEntity ConnectedEntity;

        public Ground ConnectedGround;
        /// <summary>
        /// Index into ConnectedGround.Segments. Move lets it go one past either end to signal a
        /// crossing, and sets it to -1 when the ground is invalidated.
        /// </summary>
        public int GroundSegment;
        /// <summary>
        /// Fraction along the current segment, 0 at Points[0] and 1 at Points[1]; Move multiplies
        /// it by the segment length to get the distance travelled.
        /// </summary>
        public float GroundSegmentDelta;

        public float Depth;
        public AABB Bounds;
        public bool IgnoreBounds;

        /// <summary>
        /// Builds a box spanning from the anchor point to where the velocity would carry it, with Z
        /// fixed from -1000 to 1000.
        /// </summary>
        private AABB VelocityToBounds(Vector2 Pos, Vector2 Velocity)
        {
            Vector2 Max = Pos;
            Vector2 Min = Pos + Velocity;
            AABB aabb = new AABB(new Vector3(Max, -1000), new Vector3(Min, 1000));
            return aabb;
        }
        public void CreateBounds()
        {
            // Needs ConnectedEntity to be set, and uses the X and Y last written by MoveTo.
            Bounds = VelocityToBounds(new Vector2(X, Y), ConnectedEntity.VelTrans);
        }

        public void Update(GameTime time)
        {
            if (!Anchored)
            {
                // ElapsedGameTime.Milliseconds is only the millisecond component of the frame's
                // TimeSpan, so whole milliseconds are added.
                TimeSinceAnchored += time.ElapsedGameTime.Milliseconds;
            }
            else
            {
                TimeSinceAnchored = 0f;
            }
        }

        public void Move(float amount)
        {
            if (ConnectedGround == null) return;
            // An invalidated ground detaches the anchor and gives the entity a velocity of (0, 6)
            // instead of moving it.
            if (ConnectedGround.Invalidated)
            {
                ConnectedGround = null;
                GroundSegment = -1;
                Anchored = false;

                ConnectedEntity.Velocity = new Vector2(0f, 6f);
                return;
            }

            // Each pass either uses up the remaining distance inside one segment, or moves to the
            // boundary, steps the index past it and keeps the overshoot in amount for the next
            // pass.
            while (amount != 0)
            {
                bool bSkipAround = false;
                // An out-of-range index means the previous pass stepped off this ground's segment
                // list, so it must be resolved before Segments is indexed again.
                if (GroundSegment < 0 ||
                    GroundSegment >= ConnectedGround.Segments.Count)
                {
                    if (ConnectedGround.Left != null &&
                        GroundSegment < 0)
                    {
                        // A non-wall neighbour is entered at its last segment; GroundSegmentDelta
                        // is already 1 from the backward step, so the anchor resumes at that
                        // segment's right end.
                        if (!ConnectedGround.Left.isWall)
                        {
                            ConnectedGround = ConnectedGround.Left;
                            GroundSegment = ConnectedGround.Segments.Count - 1;
                        }
                        else
                        {
                            // A wall whose top is above the anchor's Y blocks the move: the index
                            // goes from -1 back to segment 0 at 0.2 along, and any remaining
                            // distance is dropped.
                            if (ConnectedGround.Left.Bounds.Hi.Y > Y)
                            {
                                bSkipAround = true;
                                GroundSegmentDelta = 0.2f;
                                GroundSegment++;
                                return;
                            }
                            else
                            {
                                // A wall at or below Y clamps the anchor to the start of the first
                                // segment and reports the end of the ground to the entity.
                                if (GroundSegment < 0)
                                {
                                    GroundSegment = 0;
                                    GroundSegmentDelta = 0f;
                                }
                                if (GroundSegment >= ConnectedGround.Segments.Count)
                                {
                                    GroundSegment = ConnectedGround.Segments.Count - 1;
                                    GroundSegmentDelta = 1f;
                                }
                                ConnectedEntity.OnEndGround();

                                return;
                            }
                        }
                    }
                    else if (ConnectedGround.Right != null &&
                            GroundSegment >= ConnectedGround.Segments.Count)
                    {
                        // The right neighbour is entered at segment 0; GroundSegmentDelta is
                        // already 0 from the forward step.
                        if (!ConnectedGround.Right.isWall)
                        {
                            ConnectedGround = ConnectedGround.Right;
                            GroundSegment = 0;
                        }
                        else
                        {
                            // A wall on the right above Y sends the anchor back to the last
                            // segment at 0.8 along and drops the rest of the distance.
                            if (ConnectedGround.Right.Bounds.Hi.Y > Y)
                            {
                                bSkipAround = true;
                                GroundSegmentDelta = 0.8f;
                                GroundSegment--;
                                return;
                            }
                            else
                            {
                                if (GroundSegment < 0)
                                {
                                    GroundSegment = 0;
                                    GroundSegmentDelta = 0f;
                                }
                                if (GroundSegment >= ConnectedGround.Segments.Count)
                                {
                                    GroundSegment = ConnectedGround.Segments.Count - 1;
                                    GroundSegmentDelta = 1f;
                                }
                                ConnectedEntity.OnEndGround();

                                return;
                            }
                        }
                    }
                    else if (GroundSegment < 0 ||
                            (GroundSegment >= ConnectedGround.Segments.Count && !bSkipAround))
                    {
                        if (GroundSegment < 0)
                        {
                            GroundSegment = 0;
                            GroundSegmentDelta = 0f;
                        }
                        if (GroundSegment >= ConnectedGround.Segments.Count)
                        {
                            GroundSegment = ConnectedGround.Segments.Count - 1;
                            GroundSegmentDelta = 1f;
                        }
                        ConnectedEntity.OnEndGround();

                        return;
                    }
                }

                GroundSegment Left = ConnectedGround.Segments[GroundSegment];
                // Get End Segment //
                GroundSegment Right = ConnectedGround.Segments[GroundSegment];
                if (amount < 0 && GroundSegment > 0)
                {
                    // Under Flow
                    GroundSegment PreviousSegment = ConnectedGround.Segments[GroundSegment - 1];
                }
                if (amount > 0 && GroundSegment < (ConnectedGround.Segments.Count - 1))
                {
                    GroundSegment NextSegment = ConnectedGround.Segments[GroundSegment + 1];
                }

                // Get Length //
                float Length = (Left.Points[1] - Left.Points[0]).Length();
                // Convert Delta to True Length //
                float PrevLength = GroundSegmentDelta * Length;
                // Example: a segment of length 10 at delta 0.5 is 5 along; an amount of 3 gives 8,
                // which fits, so delta becomes 0.8 and the loop ends.
                if (PrevLength + amount <= Length &&
                    PrevLength + amount > 0)
                {
                    PrevLength += amount;
                    amount = 0;
                    GroundSegmentDelta = PrevLength / Length;
                }
                else
                {
                    float SubAmount = 0;
                    // Overshoot example from 5 along: an amount of 7 reaches 12, so SubAmount is
                    // 2, the index moves to the next segment at delta 0, and the next pass moves 2
                    // more. Backward, an amount of -7 reaches -2, so the index steps back at delta
                    // 1 and -2 carries over.
                    if (PrevLength + amount > Length)
                    {
                        SubAmount = (PrevLength + amount) - Length;
                        amount -= SubAmount;
                        GroundSegment++;
                        GroundSegmentDelta = 0;
                    }
                    else if ((PrevLength + amount) < 0)
                    {
                        SubAmount = (PrevLength + amount);
                        amount -= SubAmount;
                        GroundSegment--;
                        GroundSegmentDelta = 1;
                    }
                    PrevLength += amount;
                    // The overshoot becomes the amount for the next pass. If the total lands
                    // exactly on 0, neither branch runs, SubAmount stays 0 and the loop ends.
                    amount = SubAmount;
                }

                // If the step left the segment list, positioning waits until the next pass
                // resolves the crossing.
                if (GroundSegment >= 0 && GroundSegment < ConnectedGround.Segments.Count)
                {
                    // The point is Points[0] of Left, the segment read at the top of this pass,
                    // plus GroundSegmentDelta of the way toward its Points[1].
                    Vector3 Delta = Left.Points[1] - Left.Points[0];
                    Delta *= GroundSegmentDelta;
                    Vector3 Prev = Left.Points[0] + Delta;

                    MoveTo(Prev);
                }

            }
        }

        private void MoveTo(Vector3 MoveTo)
        {
            ConnectedEntity.Position = new ZcVector2(MoveTo.X, MoveTo.Y);
            // Depth is stored as the negated Z of the target point.
            ConnectedEntity.Depth = -MoveTo.Z;
            ConnectedEntity.TargetGroundAngle = 0f;

            // TargetGroundAngle comes from the segment projected onto X and Z. With absolute
            // differences, asin(|dz| / length) is its angle to the X axis, between 0 and pi/2.
            Vector2 Right = new Vector2(ConnectedGround.Segments[GroundSegment].Points[1].X, ConnectedGround.Segments[GroundSegment].Points[1].Z);
            Vector2 Left = new Vector2(ConnectedGround.Segments[GroundSegment].Points[0].X, ConnectedGround.Segments[GroundSegment].Points[0].Z);

            Vector2 HypoDiff = Left - Right;
            Vector2 OppDiff = Vector2.UnitY;

            if (HypoDiff.Y < 0)
                HypoDiff.Y = -HypoDiff.Y;
            if (HypoDiff.X < 0)
                HypoDiff.X = -HypoDiff.X;

            OppDiff *= (HypoDiff.Y);

            // TargetGroundAngleZ uses the X and Y projection in the same way. Forcing both
            // components non-positive leaves the lengths, and so the asin ratio, unchanged.
            Vector2 Right1 = new Vector2(ConnectedGround.Segments[GroundSegment].Points[1].X, ConnectedGround.Segments[GroundSegment].Points[1].Y);
            Vector2 Left1 = new Vector2(ConnectedGround.Segments[GroundSegment].Points[0].X, ConnectedGround.Segments[GroundSegment].Points[0].Y);

            Vector2 HypoDiff1 = Left1 - Right1;
            Vector2 OppDiff1 = Vector2.UnitY;

            if (HypoDiff1.Y > 0)
                HypoDiff1.Y = -HypoDiff1.Y;
            if (HypoDiff1.X > 0)
                HypoDiff1.X = -HypoDiff1.X;

            OppDiff1 *= (HypoDiff1.Y);

            // Example: endpoints (0,0,0) and (3,0,4) give differences 3 and 4, length 5 and
            // asin(0.8) ≈ 0.927. The second endpoint's Z is not smaller, so the else branch below
            // scales this to about 1.669.
            ConnectedEntity.TargetGroundAngle = (float)Math.Asin(OppDiff.Length() / HypoDiff.Length());
            // The sign depends on facing. For X,Y endpoints (0,0) and (4,3), facing right gives
            // +asin(0.6) ≈ +0.644, and facing left gives -0.644. When Points[1] lies left of
            // Points[0], the angle is replaced by pi minus it.
            if (ConnectedEntity.Instance.Facing == IxvaZa.Graphics.Facing.Right)
            {
                if (Right1.Y < Left1.Y)
                    ConnectedEntity.TargetGroundAngleZ = -(float)Math.Asin(OppDiff1.Length() / HypoDiff1.Length());
                else
                    ConnectedEntity.TargetGroundAngleZ = +(float)Math.Asin(OppDiff1.Length() / HypoDiff1.Length());

                if (Right1.X < Left1.X)
                    ConnectedEntity.TargetGroundAngleZ = (-ConnectedEntity.TargetGroundAngleZ + MathHelper.Pi);
            }
            else
            {
                if (Right1.Y > Left1.Y)
                    ConnectedEntity.TargetGroundAngleZ = -(float)Math.Asin(OppDiff1.Length() / HypoDiff1.Length());
                else
                    ConnectedEntity.TargetGroundAngleZ = +(float)Math.Asin(OppDiff1.Length() / HypoDiff1.Length());

                if (Right1.X < Left1.X)
                    ConnectedEntity.TargetGroundAngleZ = -ConnectedEntity.TargetGroundAngleZ + MathHelper.Pi;
            }

            // Right.Y and Left.Y hold the endpoints' Z values here. A decreasing Z flips the sign;
            // otherwise a nonzero angle is multiplied by 1.8.
            if (Right.Y < Left.Y)
            {
                ConnectedEntity.TargetGroundAngle = -ConnectedEntity.TargetGroundAngle;
            }
            else
            {
                if (ConnectedEntity.TargetGroundAngle != 0f)
                    ConnectedEntity.TargetGroundAngle *= 1.8f;
            }
            // The anchor's X, Y and Depth are updated to follow the entity, because the wall tests
            // in Move and CreateBounds read them.
            X = ConnectedEntity.Position.X;
            Y = ConnectedEntity.Position.Y;
            Depth = ConnectedEntity.Depth;
        }
    }
}
