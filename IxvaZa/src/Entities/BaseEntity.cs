/*
 * Defines the common base for moving, animated entities in a side-on world. Each Update call
 * applies gravity to Velocity, converts it into a scaled per-tick step (VelTrans), lets the map
 * manager clip that step against walls and ground, then moves Position unless the GroundAnchor is
 * anchored. It also eases three angles and three random scale factors toward their targets. Draw
 * copies Position and the angles into the linked AnimatedInstance, and bone helpers read that
 * instance's matrices. The PlaceOnClosestYFloor overloads search the map octree for ground
 * spanning an X and anchor the entity there, while Serialize and ReadStream save and restore state
 * in one fixed field order.
 */
using System;
using System.Collections.Generic;
using KiloWatt.Base.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IxvaZa.Assets;
using IxvaZa.Collision;
using IxvaZa.Graphics;
using IxvaZa.Map;
using IxvaZa.Maths;
using IxvaZa.Utility;

namespace IxvaZa.Entities;

public class BaseEntity
{
    /// <summary>
    /// One generator shared by every entity, used for the starting X scale factor and for the
    /// random target changes in Update.
    /// </summary>
    private static Random rand = new Random();

    public float MentalScaleModifierX = 1f;

    public float MentalScaleModifierY = 1f;

    public float MentalScaleModifierZ = 1f;

    public Vector2 LastPosition;

    public float _targetGroundAngle;

    public float groundAngleAmount;

    public ZcVector2 Position;

    public ZcVector2 Velocity;

    public Vector2 GroundVelocity;

    protected float groundAngleZ;

    private float groundAngleAmountZ;

    public float LastGroundAngle;

    public float GroundAngle;

    protected float FacingAngle;

    private float _targetGroundAngleZ;

    private float LastFacingAngle;

    private float _targetFacingAngle;

    private float facingAngleAmount;

    public float PrefZOffset;

    public float TargetZOffset;

    public float ZOffset;

    public bool DoVelocity = true;

    public bool DoCollision = true;

    public float Width = 0.3f;

    public float Height = 0.5f;

    public AnimatedInstance Instance;

    public Timer JumpTimer = new Timer();

    public bool CollisionEnabled = true;

    /// <summary>
    /// Per-tick displacement built in Update from Velocity: multiplied by VelocityMultiplier, Y
    /// negated, then divided by 10. Wall collision may change it by ref before Position is moved by
    /// it.
    /// </summary>
    public Vector2 VelTrans = Vector2.Zero;

    public GroundAnchor GroundAnchor = new GroundAnchor();

    public bool DoGravity = true;

    public float MaxFloorSpeed = 1.3f;

    /// <summary>
    /// Static, so changing it scales gravity and the per-tick step of every entity at once.
    /// </summary>
    public static float VelocityMultiplier = 1f;

    public Vector3 PositionOffset = Vector3.Zero;

    public List<string> TagList = new List<string>();

    private float TimeSinceHitBottom;

    public Vector2 TravelVector = default(Vector2);

    public Timer InvincibleTimer = new Timer();

    public bool bCollidedBottomLast;

    public bool LastAnchored;

    public float GroundSpeed;

    public float Depth;

    public Vector2 CollisionMove = Vector2.Zero;

    public bool HitRight;

    public bool HitLeft;

    public Vector2 HitWallDirection;

    public bool HitWall;

    public double Lifetime;

    public AABB VelocityBounds;

    private bool _attacking;

    public bool Killed;

    protected bool bDoAccurateCollision = true;

    protected bool bDoWallCollision = true;

    protected bool bDoGroundCollision = true;

    protected bool bForceAngleZInAir = true;

    public AABB Bounds;

    public int AmmoWeakType;

    public bool FacingRotateForward;

    /// <summary>
    /// Scratch list shared by all entities. The range overloads of PlaceOnClosestYFloor append
    /// matches to it, and the top-level callers clear it first and then read it.
    /// </summary>
    private static List<Ground> GroundList = new List<Ground>();

    public float TargetMentalScaleModifierX = 1f;

    public float TargetMentalScaleModifierY = 1f;

    public float TargetMentalScaleModifierZ = 1f;

    public bool StreamEnabled = true;

    private float changex;

    private float changey;

    private float changez;

    public bool QuickWalk;

    public bool AddFirst;

    /// <summary>
    /// Setting the target also fixes the per-tick step at one tenth of the remaining gap, so Update
    /// reaches it in about ten ticks; e.g. FacingAngle 0 and target 2 gives a step of 0.2.
    /// </summary>
    public float TargetFacingAngle
    {
        get
        {
            return _targetFacingAngle;
        }
        set
        {
            _targetFacingAngle = value;
            facingAngleAmount = Math.Abs(_targetFacingAngle - FacingAngle) / 10f;
        }
    }

    /// <summary>
    /// Same rule as TargetFacingAngle: the step is |target - GroundAngle| / 10, taken at the moment
    /// of assignment.
    /// </summary>
    public float TargetGroundAngle
    {
        get
        {
            return _targetGroundAngle;
        }
        set
        {
            _targetGroundAngle = value;
            groundAngleAmount = Math.Abs(_targetGroundAngle - GroundAngle) / 10f;
        }
    }

    /// <summary>
    /// Update assigns 0 here on every airborne tick, which recomputes the step each time, so
    /// groundAngleZ then moves a tenth of its remaining value per tick (1, 0.9, 0.81, ...).
    /// </summary>
    public float TargetGroundAngleZ
    {
        get
        {
            return _targetGroundAngleZ;
        }
        set
        {
            _targetGroundAngleZ = value;
            groundAngleAmountZ = Math.Abs(_targetGroundAngleZ - groundAngleZ) / 10f;
        }
    }

    /// <summary>
    /// Links the instance and ground anchor back to this entity, so the instance must not be null.
    /// The starting X scale factor is rand.Next(250, 1550) / 1000, which gives 0.25 to 1.549. Y and
    /// Z keep 1, and all three targets start equal to the current values, so Update changes nothing
    /// until a random retarget fires.
    /// </summary>
    public BaseEntity(AnimatedInstance Instance)
    {
        Instance.Entity = this;
        InvincibleTimer.MillisecondsUntilExpire = 200f;
        this.Instance = Instance;
        Position.Y += 20f;
        Position.X += 14f;
        GroundAnchor.ConnectedEntity = this;
        MentalScaleModifierX = rand.Next(250, 1550);
        MentalScaleModifierX /= 1000f;
        TargetMentalScaleModifierX = MentalScaleModifierX;
        Instance.MentalScaleModifierX = MentalScaleModifierX;
        TargetMentalScaleModifierY = MentalScaleModifierY;
        Instance.MentalScaleModifierY = MentalScaleModifierY;
        TargetMentalScaleModifierZ = MentalScaleModifierZ;
        Instance.MentalScaleModifierZ = MentalScaleModifierZ;
        Instance.AttachedEntity = this;
    }

    public virtual void DrawLast(GameTime time, int index)
    {
    }

    public virtual void OnLand()
    {
    }

    public void CollideWithLevel(Vector2 VelTrans)
    {
    }

    /// <summary>
    /// Bone indices below 4 return identity. Higher ones combine the instance's current bone matrix
    /// with its world matrix, so the result is only as fresh as the last SetWorldMatrix or draw.
    /// </summary>
    public Matrix CalculateTransform(int BoneIndex)
    {
        if (BoneIndex >= 4)
        {
            Matrix matrix = Instance.ModelDraw.matrices_[BoneIndex] * Instance.worldMatrix;
            return matrix;
        }
        return Matrix.Identity;
    }

    /// <summary>
    /// Projects the instance position to screen pixels and treats it as offscreen only if it lies
    /// more than 5 pixels outside the backbuffer; e.g. X = -6 gives -6 + 5 &lt; 0 and counts as
    /// offscreen, while X = -4 does not.
    /// </summary>
    public bool IsOffscreen()
    {
        Vector3 position = Instance.Position;
        position = Assets.Manager.Instance.GraphicsDevice.Viewport.Project(position, Camera.Instance.Projection, Camera.Instance.View, Matrix.Identity);
        if (position.X + 5f < 0f || position.X - 5f > Graphics.Manager.BackbufferWidth || position.Y - 5f < 0f || position.Y + 5f > Graphics.Manager.BackbufferHeight)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// The box is seeded from bone 4 and grown with each later bone's world position. If the matrix
    /// array has no index 4, the zero box is returned unchanged.
    /// </summary>
    public AABB CalculateFromBones()
    {
        AABB box = new AABB(Vector3.Zero, Vector3.Zero);
        for (int i = 4; i <= Instance.ModelDraw.matrices_.GetUpperBound(0); i++)
        {
            if (i >= 4)
            {
                Matrix matrix = Instance.ModelDraw.matrices_[i] * Instance.worldMatrix;
                if (i == 4)
                {
                    box.Lo = matrix.Translation;
                    box.Hi = matrix.Translation;
                }
                else
                {
                    box.Include(matrix.Translation);
                }
            }
        }
        return box;
    }

    public Matrix CalculateLocalTransform(int BoneIndex)
    {
        if (BoneIndex >= 4)
        {
            Matrix matrix = Instance.ModelDraw.matrices_[BoneIndex];
            matrix.Decompose(out var scale, out var rotation, out var translation);
            return matrix;
        }
        return Matrix.Identity;
    }

    /// <summary>
    /// Uses the bone's rest transform from the model, not the animated matrices, placed by the
    /// instance's rotation and then translated to the instance position.
    /// </summary>
    public Matrix CalculateTransform2(int BoneIndex)
    {
        Matrix matrix = Matrix.Identity;
        Vector3 translation = Vector3.Zero;
        Matrix transform = Instance.ModelDraw.Model.Bones[BoneIndex].Transform;
        matrix = matrix * transform * Matrix.CreateTranslation(translation);
        Matrix matrix2 = matrix * Matrix.CreateScale(1f) * Instance.Rotation * Matrix.CreateTranslation(Instance.Position);
        matrix2.Decompose(out var scale, out var rotation, out var translation2);
        return matrix2;
    }

    /// <summary>
    /// X and Y are overwritten from Position before PositionOffset is added, and the angles are
    /// pushed to the instance before it draws.
    /// </summary>
    public virtual void Draw(GameTime gameTime)
    {
        Instance.Position.X = Position.X;
        Instance.Position.Y = Position.Y;
        Instance.GroundAngle = GroundAngle;
        Instance.groundAngleZ = groundAngleZ;
        Instance.FacingAngle = FacingAngle;
        Instance.Position += PositionOffset;
        Instance.Draw(gameTime);
    }

    public bool Attacking
    {
        get
        {
            return _attacking;
        }
        set
        {
            if (!value)
            {
                _attacking = false;
            }
            _attacking = value;
        }
    }

    /// <summary>
    /// The box runs from Pos to Pos + Velocity in X and Y and spans -1000 to 1000 in Z, so depth
    /// never limits an overlap test against it.
    /// </summary>
    private AABB VelocityToBounds(Vector2 Pos, Vector2 Velocity)
    {
        AABB result = default(AABB);
        Vector2 start = Pos;
        Vector2 end = Pos + Velocity;
        result = new AABB(new Vector3(start, -1000f), new Vector3(end, 1000f));
        return result;
    }

    /// <summary>
    /// Must run after VelTrans is set for the tick, since it reads that step; Update calls it just
    /// before the collision calls.
    /// </summary>
    public void CreateVelocityBounds()
    {
        VelocityBounds = VelocityToBounds(Position, VelTrans);
    }

    /// <summary>
    /// Order matters in this method: gravity and the clamp set Velocity, VelTrans is derived from
    /// it, the angles ease, collision adjusts VelTrans, and only then does Position move.
    /// </summary>
    public virtual void Update(GameTime time)
    {
        // A 1-in-500 chance each call picks a new target in 0.05 to 1.999. The step is a
        // thousandth of the gap, so with no further retarget it takes 1000 calls; e.g. 1.0 to 1.5
        // moves 0.0005 per call.
        if (rand.Next(500) == 0)
        {
            TargetMentalScaleModifierX = ((float)rand.Next(50, 2000) / 1000f);
            changex = (TargetMentalScaleModifierX - MentalScaleModifierX) / 1000f;
        }
        if (MentalScaleModifierX != TargetMentalScaleModifierX)
        {
            float mentalScaleModifierX = MentalScaleModifierX;
            MentalScaleModifierX += changex;
            // Snaps to the target when this step crossed it from either side, so floating-point
            // steps cannot overshoot and then move back.
            if (mentalScaleModifierX < TargetMentalScaleModifierX && MentalScaleModifierX > TargetMentalScaleModifierX)
            {
                MentalScaleModifierX = TargetMentalScaleModifierX;
            }
            if (mentalScaleModifierX > TargetMentalScaleModifierX && MentalScaleModifierX < TargetMentalScaleModifierX)
            {
                MentalScaleModifierX = TargetMentalScaleModifierX;
            }
        }
        Instance.MentalScaleModifierX = MentalScaleModifierX;
        if (rand.Next(500) == 0)
        {
            TargetMentalScaleModifierY = ((float)rand.Next(50, 2000) / 1000f);
            changey = (TargetMentalScaleModifierY - MentalScaleModifierY) / 1000f;
        }
        if (MentalScaleModifierY != TargetMentalScaleModifierY)
        {
            float mentalScaleModifierY = MentalScaleModifierY;
            MentalScaleModifierY += changey;
            if (mentalScaleModifierY < TargetMentalScaleModifierY && MentalScaleModifierY > TargetMentalScaleModifierY)
            {
                MentalScaleModifierY = TargetMentalScaleModifierY;
            }
            if (mentalScaleModifierY > TargetMentalScaleModifierY && MentalScaleModifierY < TargetMentalScaleModifierY)
            {
                MentalScaleModifierY = TargetMentalScaleModifierY;
            }
        }
        Instance.MentalScaleModifierY = MentalScaleModifierY;
        if (rand.Next(500) == 0)
        {
            TargetMentalScaleModifierZ = ((float)rand.Next(50, 2000) / 1000f);
            changez = (TargetMentalScaleModifierZ - MentalScaleModifierZ) / 1000f;
        }
        if (MentalScaleModifierZ != TargetMentalScaleModifierZ)
        {
            float mentalScaleModifierZ = MentalScaleModifierZ;
            MentalScaleModifierZ += changez;
            if (mentalScaleModifierZ < TargetMentalScaleModifierZ && MentalScaleModifierZ > TargetMentalScaleModifierZ)
            {
                MentalScaleModifierZ = TargetMentalScaleModifierZ;
            }
            if (mentalScaleModifierZ > TargetMentalScaleModifierZ && MentalScaleModifierZ < TargetMentalScaleModifierZ)
            {
                MentalScaleModifierZ = TargetMentalScaleModifierZ;
            }
        }
        // X and Y are pushed to the instance above without a null check; only this block,
        // including physics, is guarded.
        if (Instance != null)
        {
            Instance.MentalScaleModifierZ = MentalScaleModifierZ;
            MakeBoundingBox();
            Bounds.Lo.Y -= 0f;
            // Adds elapsed milliseconds divided by 100, so a 16 ms frame adds 0.16.
            Lifetime += (double)((float)time.ElapsedGameTime.Milliseconds / 100f);
            // In free-camera mode only the animation advances, and all gravity, collision and
            // movement below is skipped.
            if (Camera.Instance.Mode == CameraMode.FreeCam)
            {
                Instance.Update(time);
                return;
            }
            GroundVelocity = Vector2.Zero;
            if (!bCollidedBottomLast)
            {
                TimeSinceHitBottom += (float)time.ElapsedGameTime.Milliseconds;
            }
            // The clamp runs before gravity is added, so an airborne entity can end the tick at up
            // to 5 plus 0.15 times VelocityMultiplier.
            if (Velocity.Y > 5f)
            {
                Velocity.Y = 5f;
            }
            GroundAnchor.X = Position.X;
            GroundAnchor.Y = Position.Y;
            if (!GroundAnchor.Anchored)
            {
                if (DoGravity)
                {
                    Velocity.Y += 0.15f * VelocityMultiplier;
                }
            }
            else
            {
                Velocity.Y = 0f;
            }
            // Positive Velocity.Y means falling: gravity adds to it, and the negation makes
            // Position.Y decrease. E.g. Velocity (2, 3) with multiplier 1 gives VelTrans (0.2,
            // -0.3).
            VelTrans = new Vector2(Velocity.X * VelocityMultiplier, Velocity.Y * VelocityMultiplier);
            VelTrans.Y = 0f - VelTrans.Y;
            VelTrans /= 10f;
            if (!GroundAnchor.Anchored && bForceAngleZInAir)
            {
                TargetGroundAngleZ = 0f;
            }
            // This flag gates the easing of all three angles, not only the Z angle.
            if (bForceAngleZInAir)
            {
                if (_targetGroundAngle > GroundAngle)
                {
                    GroundAngle += groundAngleAmount;
                }
                else if (_targetGroundAngle < GroundAngle)
                {
                    GroundAngle -= groundAngleAmount;
                }
                if (_targetGroundAngleZ > groundAngleZ)
                {
                    groundAngleZ += groundAngleAmountZ;
                }
                else if (_targetGroundAngleZ < groundAngleZ)
                {
                    groundAngleZ -= groundAngleAmountZ;
                }
                if (_targetFacingAngle > FacingAngle)
                {
                    FacingAngle += facingAngleAmount;
                }
                else if (_targetFacingAngle < FacingAngle)
                {
                    FacingAngle -= facingAngleAmount;
                }
            }
            int iterations = 1;
            CollisionMove = Vector2.Zero;
            // Runs once per tick, since iterations is 1.
            for (int iteration = 0; iteration < iterations; iteration++)
            {
                // Skipped while anchored or attacking. Wall collision runs first and may shrink
                // VelTrans, and the ground test then uses that adjusted step.
                if (!GroundAnchor.Anchored && !Attacking && CollisionEnabled)
                {
                    CreateVelocityBounds();
                    if (bDoWallCollision)
                    {
                        Map.Manager.Instance.CollideWall(this, ref VelTrans);
                    }
                    // Ground is only tested while falling or level (Velocity.Y >= 0), so a rising
                    // entity passes up through floors.
                    if (bDoGroundCollision && Velocity.Y >= 0f && DoCollision)
                    {
                        GroundAnchor.CreateBounds();
                        Map.Manager.Instance.CollideGround(GroundAnchor, VelTrans);
                    }
                }
                if (!GroundAnchor.Anchored)
                {
                    TargetZOffset = PrefZOffset;
                }
                // Moves a fifth of the remaining gap each tick; e.g. from 0 toward 10 it goes 2,
                // 3.6, 4.88.
                if (ZOffset != TargetZOffset)
                {
                    ZOffset += (TargetZOffset - ZOffset) / 5f;
                }
                LastAnchored = GroundAnchor.Anchored;
                LastPosition = Position;
                // Anchored is read again after the collision calls, so if they anchored the
                // entity, this tick's free move is dropped.
                if (!GroundAnchor.Anchored && DoVelocity)
                {
                    Position += VelTrans;
                }
            }
            // Animation is skipped for shared instances and for QuickWalk, so those are advanced
            // outside this method.
            if (!Instance.SharedInstance && !QuickWalk)
            {
                Instance.Update(time);
            }
            LastFacingAngle = FacingAngle;
            LastGroundAngle = GroundAngle;
            GroundAnchor.Update(time);
        }
    }

    /// <summary>
    /// Builds a flat box from Position covering 0.8 * Scale.X to each side and 2 * Scale.Y upward,
    /// with Z fixed at -4 to 4. E.g. Position (10, 5) and Scale (1, 1) give Lo (9.2, 5, -4) and Hi
    /// (10.8, 7, 4).
    /// </summary>
    public virtual void MakeBoundingBox()
    {
        Bounds = new AABB(new Vector3(Position, 0f), new Vector3(Position, 0f));
        Bounds.Include(new Vector3(Position - new Vector2(0.8f * Instance.Scale.X, 0f), 0f));
        Bounds.Include(new Vector3(Position + new Vector2(0.8f * Instance.Scale.X, 0f), 0f));
        Bounds.Include(new Vector3(Position + new Vector2(0f, 2f * Instance.Scale.Y), 0f));
        Bounds.Lo.Z = -4f;
        Bounds.Hi.Z = 4f;
    }

    /// <summary>
    /// Depth-first search that returns the first ground whose X range includes X, checking this
    /// leaf's objects before its children. It returns null if nothing matches.
    /// </summary>
    public Ground PlaceOnClosestYFloor(float X, OctreeLeaf leaf)
    {
        Ground result = null;
        foreach (StaticInstance containedObject in leaf.ContainedObjects)
        {
            foreach (Ground ground in containedObject.Ground)
            {
                if (ground.Bounds.Lo.X <= X && ground.Bounds.Hi.X >= X)
                {
                    result = ground;
                    return result;
                }
            }
        }
        if (leaf.ChildLeaves != null)
        {
            foreach (OctreeLeaf childLeaf in leaf.ChildLeaves)
            {
                if (leaf.ContainerBox.Min.X <= X && leaf.ContainerBox.Max.X > X)
                {
                    Ground ground2 = PlaceOnClosestYFloor(X, childLeaf);
                    if (ground2 != null)
                    {
                        result = ground2;
                        return result;
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Appends every ground spanning X whose bottom is at or above MinY to the shared GroundList,
    /// without clearing it. The caller clears the list before the search and sorts it afterward.
    /// </summary>
    public void PlaceOnClosestYFloor(float X, OctreeLeaf leaf, float MinY)
    {
        foreach (StaticInstance containedObject in leaf.ContainedObjects)
        {
            foreach (Ground ground in containedObject.Ground)
            {
                if (ground.Bounds.Lo.X <= X && ground.Bounds.Hi.X >= X && ground.Bounds.Lo.Y >= MinY)
                {
                    GroundList.Add(ground);
                }
            }
        }
        if (leaf.ChildLeaves == null)
        {
            return;
        }
        foreach (OctreeLeaf childLeaf in leaf.ChildLeaves)
        {
            if (leaf.ContainerBox.Max.Y > MinY)
            {
                PlaceOnClosestYFloor(X, childLeaf, MinY);
            }
        }
    }

    /// <summary>
    /// Like the MinY overload, but keeps only grounds whose Y range overlaps MinY to MaxY, and only
    /// descends under a leaf whose box overlaps that band.
    /// </summary>
    public void PlaceOnClosestYFloor(float X, OctreeLeaf leaf, float MinY, float MaxY)
    {
        foreach (StaticInstance containedObject in leaf.ContainedObjects)
        {
            foreach (Ground ground in containedObject.Ground)
            {
                if (ground.Bounds.Lo.X <= X && ground.Bounds.Hi.X >= X && ground.Bounds.Hi.Y >= MinY && ground.Bounds.Lo.Y <= MaxY)
                {
                    GroundList.Add(ground);
                }
            }
        }
        if (leaf.ChildLeaves == null)
        {
            return;
        }
        foreach (OctreeLeaf childLeaf in leaf.ChildLeaves)
        {
            if (leaf.ContainerBox.Max.Y >= MinY && leaf.ContainerBox.Min.Y <= MaxY)
            {
                PlaceOnClosestYFloor(X, childLeaf, MinY, MaxY);
            }
        }
    }

    /// <summary>
    /// Tries each top-level leaf spanning X in turn until one yields a ground. It then anchors at
    /// segment 0 with zero delta and moves Position to that segment's first point, not to X.
    /// </summary>
    public void PlaceOnClosestYFloor(float X)
    {
        if (Map.Manager.Instance.Octree.ChildLeaves == null)
        {
            return;
        }
        foreach (OctreeLeaf childLeaf in Map.Manager.Instance.Octree.ChildLeaves)
        {
            if (childLeaf.ContainerBox.Min.X <= X && childLeaf.ContainerBox.Max.X > X)
            {
                Ground ground = PlaceOnClosestYFloor(X, childLeaf);
                if (ground != null)
                {
                    GroundAnchor.ConnectedGround = ground;
                    GroundAnchor.Anchored = true;
                    GroundAnchor.GroundSegmentDelta = 0f;
                    GroundAnchor.GroundSegment = 0;
                    Position = new Vector2(GroundAnchor.ConnectedGround.Segments[0].Points[0].X, GroundAnchor.ConnectedGround.Segments[0].Points[0].Y);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Orders grounds by ascending bottom Y, with ties returning 0, so after sorting GroundList[0]
    /// is the ground with the lowest Lo.Y.
    /// </summary>
    public int SortGroundsByY(Ground groundA, Ground groundB)
    {
        if (groundA.Bounds.Lo.Y > groundB.Bounds.Lo.Y)
        {
            return 1;
        }
        if (groundA.Bounds.Lo.Y < groundB.Bounds.Lo.Y)
        {
            return -1;
        }
        return 0;
    }

    /// <summary>
    /// Only the first top-level leaf spanning X is searched: if it yields no ground, the loop
    /// breaks rather than trying later leaves. Otherwise the lowest-bottomed match is chosen and
    /// the entity is anchored at its first point.
    /// </summary>
    public void PlaceOnClosestYFloor(float X, float MinY)
    {
        GroundList.Clear();
        if (Map.Manager.Instance.Octree.ChildLeaves == null)
        {
            return;
        }
        foreach (OctreeLeaf childLeaf in Map.Manager.Instance.Octree.ChildLeaves)
        {
            if (childLeaf.ContainerBox.Min.X <= X && childLeaf.ContainerBox.Max.X > X)
            {
                PlaceOnClosestYFloor(X, childLeaf, MinY);
                if (GroundList.Count == 0)
                {
                    break;
                }
                GroundList.Sort(SortGroundsByY);
                Ground ground = GroundList[0];
                if (ground != null)
                {
                    GroundAnchor.ConnectedGround = ground;
                    GroundAnchor.Anchored = true;
                    GroundAnchor.GroundSegmentDelta = 0f;
                    GroundAnchor.GroundSegment = 0;
                    Position = new Vector2(GroundAnchor.ConnectedGround.Segments[0].Points[0].X, GroundAnchor.ConnectedGround.Segments[0].Points[0].Y);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Same flow as the MinY overload, with matches limited to the MinY to MaxY band.
    /// </summary>
    public void PlaceOnClosestYFloor(float X, float MinY, float MaxY)
    {
        GroundList.Clear();
        if (Map.Manager.Instance.Octree.ChildLeaves == null)
        {
            return;
        }
        foreach (OctreeLeaf childLeaf in Map.Manager.Instance.Octree.ChildLeaves)
        {
            if (childLeaf.ContainerBox.Min.X <= X && childLeaf.ContainerBox.Max.X > X)
            {
                PlaceOnClosestYFloor(X, childLeaf, MinY, MaxY);
                if (GroundList.Count == 0)
                {
                    break;
                }
                GroundList.Sort(SortGroundsByY);
                Ground ground = GroundList[0];
                if (ground != null)
                {
                    GroundAnchor.ConnectedGround = ground;
                    GroundAnchor.Anchored = true;
                    GroundAnchor.GroundSegmentDelta = 0f;
                    GroundAnchor.GroundSegment = 0;
                    Position = new Vector2(GroundAnchor.ConnectedGround.Segments[0].Points[0].X, GroundAnchor.ConnectedGround.Segments[0].Points[0].Y);
                    break;
                }
            }
        }
    }

    public virtual void PreDraw()
    {
    }

    /// <summary>
    /// Calls PreDraw and refreshes the world matrix first so CalculateTransform sees current poses.
    /// Bones below index 4 yield identity and so a zero translation, which is skipped. Others count
    /// only within 10 units of the entity unless bIgnoreRange is set.
    /// </summary>
    public AABB GetAverageLocalPosOffsetFromBones(bool bIgnoreRange)
    {
        PreDraw();
        Vector3 vector = new Vector3(Position, Depth);
        AABB box = new AABB(vector, vector);
        Instance.SetWorldMatrix(this);
        foreach (ModelBone bone in Instance.Model.Bones)
        {
            Vector3 translation = CalculateTransform(bone.Index).Translation;
            if (!(translation == Vector3.Zero) && ((vector - translation).Length() < 10f || bIgnoreRange))
            {
                box.Include(translation);
            }
        }
        return box;
    }

    public virtual void OnEndGround()
    {
    }

    public virtual void OnSpawnGroup(List<BaseEntity> Members)
    {
    }

    /// <summary>
    /// ReadStream must read exactly this sequence and types, so any field added here needs a
    /// matching read at the same position. Velocity, FacingAngle and ZOffset are not part of the
    /// stream.
    /// </summary>
    public virtual void Serialize(System.IO.BinaryWriter stream)
    {
        stream.Write(_attacking);
        stream.Write(_targetFacingAngle);
        stream.Write(_targetGroundAngle);
        stream.Write(_targetGroundAngleZ);
        stream.Write(AmmoWeakType);
        stream.Write(bCollidedBottomLast);
        stream.Write(bDoAccurateCollision);
        stream.Write(bDoGroundCollision);
        stream.Write(bDoWallCollision);
        stream.Write(bForceAngleZInAir);
        stream.Write(Bounds.Lo.X);
        stream.Write(Bounds.Lo.Y);
        stream.Write(Bounds.Lo.Z);
        stream.Write(Bounds.Hi.X);
        stream.Write(Bounds.Hi.Y);
        stream.Write(Bounds.Hi.Z);
        stream.Write(changex);
        stream.Write(changey);
        stream.Write(changez);
        stream.Write(CollisionEnabled);
        stream.Write(CollisionMove.X);
        stream.Write(CollisionMove.Y);
        stream.Write(Depth);
        stream.Write(DoCollision);
        stream.Write(DoGravity);
        stream.Write(DoVelocity);
        stream.Write(facingAngleAmount);
        stream.Write(FacingRotateForward);
        stream.Write(GroundAnchor.Anchored);
        // The anchor block is written only when anchored, and the ground is stored by its ID
        // rather than by reference.
        if (GroundAnchor.Anchored)
        {
            stream.Write(GroundAnchor.X);
            stream.Write(GroundAnchor.Y);
            stream.Write(GroundAnchor.ConnectedGround.ID);
            stream.Write(GroundAnchor.GroundSegment);
            stream.Write(GroundAnchor.GroundSegmentDelta);
            stream.Write(GroundAnchor.IgnoreBounds);
            stream.Write(GroundAnchor.TimeSinceAnchored);
        }
        stream.Write(GroundAngle);
        stream.Write(GroundSpeed);
        stream.Write(GroundVelocity.X);
        stream.Write(GroundVelocity.Y);
        stream.Write(Height);
        stream.Write(HitLeft);
        stream.Write(HitRight);
        stream.Write(HitWall);
        stream.Write(HitWallDirection.X);
        stream.Write(HitWallDirection.Y);
        InvincibleTimer.Serialize(stream);
        JumpTimer.Serialize(stream);
        stream.Write(Killed);
        stream.Write(LastAnchored);
        stream.Write(LastFacingAngle);
        stream.Write(LastGroundAngle);
        stream.Write(LastPosition.X);
        stream.Write(LastPosition.Y);
        stream.Write(MaxFloorSpeed);
        stream.Write(MentalScaleModifierX);
        stream.Write(MentalScaleModifierY);
        stream.Write(MentalScaleModifierZ);
        stream.Write(Position.X);
        stream.Write(Position.Y);
        stream.Write(PrefZOffset);
        stream.Write(TargetMentalScaleModifierX);
        stream.Write(TargetMentalScaleModifierY);
        stream.Write(TargetMentalScaleModifierZ);
        stream.Write(TargetZOffset);
        stream.Write(TimeSinceHitBottom);
        stream.Write(TravelVector.X);
        stream.Write(TravelVector.Y);
    }

    /// <summary>
    /// Assigns backing fields directly, so the Target* setters do not run and the step amounts are
    /// not recomputed. facingAngleAmount comes from the stream, while groundAngleAmount and
    /// groundAngleAmountZ keep their current values.
    /// </summary>
    public virtual void ReadStream(System.IO.BinaryReader stream)
    {
        _attacking = stream.ReadBoolean();
        _targetFacingAngle = stream.ReadSingle();
        _targetGroundAngle = stream.ReadSingle();
        _targetGroundAngleZ = stream.ReadSingle();
        AmmoWeakType = stream.ReadInt32();
        bCollidedBottomLast = stream.ReadBoolean();
        bDoAccurateCollision = stream.ReadBoolean();
        bDoGroundCollision = stream.ReadBoolean();
        bDoWallCollision = stream.ReadBoolean();
        bForceAngleZInAir = stream.ReadBoolean();
        // C# evaluates arguments left to right, so the six reads match the Lo then Hi order
        // written by Serialize.
        Bounds = new AABB(new Vector3(stream.ReadSingle(), stream.ReadSingle(), stream.ReadSingle()), new Vector3(stream.ReadSingle(), stream.ReadSingle(), stream.ReadSingle()));
        changex = stream.ReadSingle();
        changey = stream.ReadSingle();
        changez = stream.ReadSingle();
        CollisionEnabled = stream.ReadBoolean();
        CollisionMove = new Vector2(stream.ReadSingle(), stream.ReadSingle());
        Depth = stream.ReadSingle();
        DoCollision = stream.ReadBoolean();
        DoGravity = stream.ReadBoolean();
        DoVelocity = stream.ReadBoolean();
        facingAngleAmount = stream.ReadSingle();
        FacingRotateForward = stream.ReadBoolean();
        GroundAnchor.Anchored = stream.ReadBoolean();
        // Mirrors the conditional block in Serialize. The ground is resolved through the map
        // manager by ID, so the map must already be loaded before this runs.
        if (GroundAnchor.Anchored)
        {
            GroundAnchor.X = stream.ReadSingle();
            GroundAnchor.Y = stream.ReadSingle();
            int groundId = stream.ReadInt32();
            GroundAnchor.ConnectedGround = Map.Manager.Instance.FindGroundWithID(groundId);
            GroundAnchor.GroundSegment = stream.ReadInt32();
            GroundAnchor.GroundSegmentDelta = stream.ReadSingle();
            GroundAnchor.IgnoreBounds = stream.ReadBoolean();
            GroundAnchor.TimeSinceAnchored = stream.ReadSingle();
        }
        GroundAngle = stream.ReadSingle();
        GroundSpeed = stream.ReadSingle();
        GroundVelocity = new Vector2(stream.ReadSingle(), stream.ReadSingle());
        Height = stream.ReadSingle();
        HitLeft = stream.ReadBoolean();
        HitRight = stream.ReadBoolean();
        HitWall = stream.ReadBoolean();
        HitWallDirection = new Vector2(stream.ReadSingle(), stream.ReadSingle());
        InvincibleTimer.ReadStream(stream);
        JumpTimer.ReadStream(stream);
        Killed = stream.ReadBoolean();
        LastAnchored = stream.ReadBoolean();
        LastFacingAngle = stream.ReadSingle();
        LastGroundAngle = stream.ReadSingle();
        LastPosition = new Vector2(stream.ReadSingle(), stream.ReadSingle());
        MaxFloorSpeed = stream.ReadSingle();
        MentalScaleModifierX = stream.ReadSingle();
        MentalScaleModifierY = stream.ReadSingle();
        MentalScaleModifierZ = stream.ReadSingle();
        Position = new Vector2(stream.ReadSingle(), stream.ReadSingle());
        PrefZOffset = stream.ReadSingle();
        TargetMentalScaleModifierX = stream.ReadSingle();
        TargetMentalScaleModifierY = stream.ReadSingle();
        TargetMentalScaleModifierZ = stream.ReadSingle();
        TargetZOffset = stream.ReadSingle();
        TimeSinceHitBottom = stream.ReadSingle();
        TravelVector = new Vector2(stream.ReadSingle(), stream.ReadSingle());
    }
}
