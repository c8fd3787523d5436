/*
 * Snapshot of an entity's placement: position, velocity, the three ground angles, which ground and
 * segment it is on, how far along it, whether it is anchored, and its depth.
 */
using IxvaZa.Entities;
using IxvaZa.Graphics;
using IxvaZa.Collision;
using IxvaZa.Map;
using IxvaZa.Maths;

using System;
using Microsoft.Xna.Framework;

namespace Privates
{
    public struct GhostPosition
    {
        public Vector2 Pos;

        public float groundAngle;
        public float groundAngleZ;
        public float groundAngleX;

        public Vector2 Velocity;

        public Ground Ground;
        public int GroundSegment;
        public Single GroundDelta;
        public bool bGroundAnchored;
        public float Depth;

        /// <summary>
        /// Takes depth first, then the angles in the order angle, Z, X and the ground values as
        /// segment, delta, ground.
        /// </summary>
        public GhostPosition(float depth, Vector2 pos, Vector2 vel, float angle, float angleZ, float angleX,
            int groundSegment, Single groundDelta, Ground ground, bool bAnchored)
        {
            this.Depth    = depth;
            this.Pos      = pos;
            this.Velocity = vel;
            this.groundAngle = angle; this.groundAngleZ = angleZ; this.groundAngleX = angleX;
            this.GroundSegment = groundSegment; this.GroundDelta = groundDelta;
            this.Ground = ground;
            this.bGroundAnchored = bAnchored;
        }
    }   
}
