/*
 * Lays out a 13 by 6 staggered grid of hexagonal tiles that serves as floor, lets a cancerous
 * state spread between tiles, and lets fire particles burn cancerous tiles away. CellFloor.Create
 * places each Cell and its model, then CreateGroundList turns intact tiles into Ground surfaces
 * and registers the floor with the map manager's ExtraGround. When a tile is destroyed it asks its
 * CellFloor to rebuild every surface, and each rebuild hands every Cell a fresh Ground through
 * TransferGround, so entities anchored to it follow. Serialize and ReadStream save and restore
 * per-tile flags in one fixed order.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using IxvaZa.Collision;
using IxvaZa.Graphics;
using IxvaZa.Map;
using Microsoft.Xna.Framework.Graphics;
using IxvaZa.Particles;
using IxvaZa.Entities;
using System.IO;
using IxvaZa.Assets;
using IxvaZa.Utility;
using Systems = IxvaZa.Graphics.Manager.ParticleTypes;

namespace Privates
{
    /// <summary>
    /// One hexagonal tile. It is set as owner of its Ground and segments and implements the
    /// collision callbacks, of which only the particle one acts.
    /// </summary>
    public class Cell : IGroundConnectedObject
    {
        public bool Cancerous = false;
        public bool Destroyed = false;
        /// <summary>
        /// Set by Create: X is the hexagon's leftmost point and Y is its flat edge with the larger
        /// Y value, where the walkable segments are built; the hexagon reaches down to Y - 2*hei1.
        /// </summary>
        public Vector2 Pos;
        private CellFloor CellFloor;
        /// <summary>
        /// True for odd columns, which Create starts hei1 lower in Y; CreateGroundList uses it to
        /// choose which row holds the slanted neighbours.
        /// </summary>
        public bool Alt = false;
        public Ground Floor;
        /// <summary>
        /// Only fire hits while Cancerous take a life, so a cancerous tile is destroyed on its
        /// eighth hit.
        /// </summary>
        public int Lives = 8;
        public StaticInstance Model;
        public Vector3 Centre;

        /// <summary>
        /// Static, so one generator is shared by every tile for particle jitter.
        /// </summary>
        static Random rand = new Random();

        public List<Ground> groundList = new List<Ground>();

        /// <summary>
        /// Cancerize starts it for 3000 ms; Update reads its Delta into Model.blend, and its expiry
        /// lets SpreadTimer start.
        /// </summary>
        public Timer CancerTurnTimer = new Timer();
        public Timer SpreadTimer = new Timer();

        public Cell(CellFloor CellFloor)
        {
            // A cancerous tile waits 20000 ms (20 s) before it can spread.
            SpreadTimer.MillisecondsUntilExpire = 20000;
            this.CellFloor = CellFloor;
        }

        /// <summary>
        /// Reacts only to particles of the Fire system. Each hit on a cancerous tile sprays three
        /// Lifeforce particles at Centre, offset 0 to 0.99 in X, and costs one life.
        /// </summary>
        public void HandleCollision(Ground ground, int Segment, IHasPosition particle)
        {
            if (particle.System == IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)Systems.Fire])
            {
                if (Cancerous)
                {
                    IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)Systems.Lifeforce].AddParticle(Centre + new Vector3(rand.Next(100) / 100.0f, 0, 0), Vector3.Zero);
                    IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)Systems.Lifeforce].AddParticle(Centre + new Vector3(rand.Next(100) / 100.0f, 0, 0), Vector3.Zero);
                    IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)Systems.Lifeforce].AddParticle(Centre + new Vector3(rand.Next(100) / 100.0f, 0, 0), Vector3.Zero);
                    Lives--;
                }
                if (Lives == 0)
                {
                    IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)Systems.Lifeforce].AddParticle(Centre + new Vector3(rand.Next(100) / 100.0f, 0, 0), Vector3.Zero);
                    IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)Systems.Lifeforce].AddParticle(Centre + new Vector3(rand.Next(100) / 100.0f, 0, 0), Vector3.Zero);
                    IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)Systems.Lifeforce].AddParticle(Centre + new Vector3(rand.Next(100) / 100.0f, 0, 0), Vector3.Zero);
                    IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)Systems.Lifeforce].AddParticle(Centre + new Vector3(rand.Next(100) / 100.0f, 0, 0), Vector3.Zero);
                    IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)Systems.Lifeforce].AddParticle(Centre + new Vector3(rand.Next(100) / 100.0f, 0, 0), Vector3.Zero);
                    IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)Systems.Lifeforce].AddParticle(Centre + new Vector3(rand.Next(100) / 100.0f, 0, 0), Vector3.Zero);
                    Model.Alpha = 0;
                    
                    // Destroyed is set before TransferGround(null) so entities anchored here are
                    // unanchored as well as moved, and before the rebuild so CreateGroundList
                    // leaves this tile out and reopens the edges its neighbours shared with it.
                    Destroyed = true;

                    TransferGround(null);
                    CellFloor.CreateGroundList();
                }
            }
        }
        public void HandleCollision(Ground ground, int Segment, BaseEntity entity)
        {
            
        }
        public void HandleCollision(Ground ground, int Segment, GroundAnchor anchor)
        {

        }

        /// <summary>
        /// Moves each anchored map object whose ConnectedGround is this tile's current Floor onto
        /// the given ground, then makes that ground the Floor. While Floor is null the null check
        /// lets nothing match. On a destroyed tile the objects are also unanchored, so passing null
        /// detaches them.
        /// </summary>
        public void TransferGround(Ground ground)
        {
            foreach (BaseEntity entity in IxvaZa.Map.Manager.Instance.ObjectList)
            {
                if (entity.GroundAnchor.Anchored == true && entity.GroundAnchor.ConnectedGround == Floor && entity.GroundAnchor.ConnectedGround != null)
                {
                    entity.GroundAnchor.ConnectedGround = ground;
                    if (Destroyed)
                    {
                        entity.GroundAnchor.Anchored = false;
                    }
                }
            }
            Floor = ground;
        }

        /// <summary>
        /// Called each frame from CellFloor.Update for every tile, destroyed or not.
        /// </summary>
        public void Update()
        {
            Model.AmbientMultiplier = 2;
            // Once either timer has expired, SpreadTimer is started if idle; CellFloor.Update
            // spreads from a tile when this timer reports expired.
            if (CancerTurnTimer.Expired || SpreadTimer.Expired)
            {
                if (!SpreadTimer.Running)
                    SpreadTimer.Start();
            }
            if (!Cancerous)
                Model.blend = 0;
            Model.blend = CancerTurnTimer.Delta;
        }

        /// <summary>
        /// Only the first call on a tile starts the 3000 ms turn timer and takes one from the
        /// static leftCount; later calls leave both alone.
        /// </summary>
        public void Cancerize()
        {
            if (!Cancerous)
            {
                CancerTurnTimer.MillisecondsUntilExpire = 3000;
                CancerTurnTimer.Start();
                CellFloor.leftCount--;
            }
            Cancerous = true;
        }
    }

    /// <summary>
    /// Owns the tile grid, its models and the Ground lists it exposes through IExtraGround.
    /// </summary>
    public class CellFloor : IExtraGround
    {
        /// <summary>
        /// 13 columns by 6 rows gives 78 tiles; CellArray is indexed [column, row].
        /// </summary>
        public const int CellCountX = 13;
        public const int CellCountY = 6;
        /// <summary>
        /// startX is the X of column 0 and Y the edge level of row 0 in even columns.
        /// </summary>
        public const float startX = 1082.687f;
        public const float endX = 1171f;
        public const float Y = -315.55f;

        Random rand = new Random();

        /// <summary>
        /// Hexagon geometry: wid2 is the horizontal run of a slanted edge, wid1 the flat edge and
        /// hei1 half the height; width is wid2 + wid1 + wid2 (3 * 3.3966534 = 10.1899602).
        /// </summary>
        public const float width = 10.1899605f;
        public const float wid1 = 3.3966534f;
        public const float wid2 = 3.3966534f;
        public const float hei1 = 2.2644355f;


        /// <summary>
        /// Filled by Create; Update and CreateGroundList assume it exists, while Serialize and
        /// ReadStream check for null.
        /// </summary>
        public Cell[,] CellArray;

        List<Ground> groundList = new List<Ground>();
        List<Ground> wallList = new List<Ground>();

        /// <summary>
        /// Rebuilds every surface from the current Destroyed flags, giving each intact tile one
        /// Ground of up to three segments along its Pos.Y edge, then links grounds whose ends meet.
        /// Called by Create, by a tile when it is destroyed, and by ReadStream.
        /// </summary>
        public void CreateGroundList()
        {
            List<Ground> newGroundList = new List<Ground>();
            List<Ground> newWallList = new List<Ground>();

            // lowest[x] counts the run of destroyed tiles from row 0; e.g. rows 0 and 1 destroyed
            // and row 2 intact give 2, and those two rows are skipped below without any
            // TransferGround call.
            int[] lowest = new int[CellCountX];
            for (int x = 0; x < CellCountX; x++)
            {
                lowest[x] = 0;
                for (int y = 0; y < CellCountY; y++)
                {
                    if (CellArray[x, y].Destroyed)
                        lowest[x]++;
                    else 
                        break;
                }
            }

            for (int x = 0; x < CellCountX; x++)
            {
                for (int y = lowest[x]; y < CellCountY; y++)
                {
                    // Destroyed tiles past the first intact one still get TransferGround(null),
                    // clearing their Floor.
                    if (CellArray[x, y].Destroyed)
                    {
                        CellArray[x, y].TransferGround(null);
                        continue;
                    }
                    {
                        Ground ground = new Ground();

                        Vector2 pos = CellArray[x, y].Pos;

                        float X = pos.X;
                        float Y = pos.Y;

                        // A segment is left out when an intact neighbour shares that edge: left
                        // slanted edge, flat middle, right slanted edge. The flat edge is shared
                        // with row y-1 of the same column.
                        bool leftAvailable = true;
                        bool rightAvailable = true;
                        bool bottomAvailable = true;

                        // Alt columns sit hei1 lower, so their slanted neighbours are in row y;
                        // even columns use row y-1, and row 0 of an even column keeps both slanted
                        // edges. E.g. even row 2 has Pos.Y = -315.55 - 4*hei1, alt row 1 has
                        // -315.55 - 3*hei1, and that tile's lower-right edge runs from (X, Y -
                        // hei1) to (X + wid2, Y), matching this tile's left segment.
                        if (CellArray[x, y].Alt)
                        {
                            if (x > 0)
                            {
                                if (CellArray[x - 1, y].Destroyed == false)
                                    leftAvailable = false;
                            }
                            if (x < CellCountX - 1)
                            {
                                if (CellArray[x + 1, y].Destroyed == false)
                                    rightAvailable = false;
                            }
                        }
                        else if(y > 0)
                        {
                            if (x > 0)
                            {
                                if (CellArray[x - 1, y - 1].Destroyed == false)
                                    leftAvailable = false;
                            }
                            if (x < CellCountX - 1)
                            {
                                if (CellArray[x + 1, y - 1].Destroyed == false)
                                    rightAvailable = false;
                            }
                        }
                        // Row 0 has no tile beyond its flat edge, so it keeps the middle segment.
                        if(y > 0)
                        {
                            if (CellArray[x, y - 1].Destroyed == false)
                                bottomAvailable = false;
                        }

                        ground.Owner = CellArray[x, y];

                        // Each edge runs left to right (GroundSegment takes its end point first),
                        // and they are added left to right. The last segment's end point is
                        // compared with another ground's first start point when they are linked
                        // below.
                        if (leftAvailable)
                        {
                            ground.AddSegment(new GroundSegment(
                                X + wid2, Y, 0,
                                X, Y - hei1, 0,
                                ground, CellArray[x, y]
                                ));
                        }
                        if (bottomAvailable)
                        {
                            ground.AddSegment(new GroundSegment(
                                X + wid2 + wid1, Y, 0,
                                X + wid2, Y, 0,
                                ground, CellArray[x, y]
                                ));
                        }
                        if (rightAvailable)
                        {
                            ground.AddSegment(new GroundSegment(
                                X + wid2 + wid1 + wid2, Y - hei1, 0,
                                X + wid2 + wid1, Y, 0,
                                ground, CellArray[x, y]
                                ));
                        }
                        // A fully covered tile yields an empty Ground that stays out of the list
                        // but still becomes the tile's Floor below.
                        if (ground.Segments.Count > 0)
                        {
                            newGroundList.Add(ground);
                        }

                        // Every rebuild makes new Ground objects, so this hand-over is what keeps
                        // entities anchored to the same tile across rebuilds.
                        CellArray[x, y].TransferGround(ground);
                    }
                }
            }
            groundList = newGroundList;
            // No walls are built, so WallList is empty after every rebuild.
            wallList = newWallList;

            // Checks every ordered pair, at most 78 * 77 = 6006; when g2's first point lies within
            // 0.1 of g's last point it is snapped to match exactly and the two are linked with g2
            // as g's right neighbour.
            foreach (Ground g in groundList)
            {
                foreach (Ground g2 in groundList)
                {
                    if (g2 == g)
                        continue;

                    if ((g2.Segments[0].Points[0] - g.Segments[g.Segments.Count - 1].Points[1]).Length() < 0.1f)
                    {
       
                        g2.Segments[0].Points[0] = g.Segments[g.Segments.Count - 1].Points[1];
                        g2.Left = g;
                        g.Right = g2;
                    }
                }
            }
        }

        private void TestHurt()
        {
        }

        /// <summary>
        /// Tiles not yet cancerous: each Create adds one per tile and each first Cancerize
        /// subtracts one. Being static, it is shared by all CellFloor instances.
        /// </summary>
        public static int leftCount;

        /// <summary>
        /// Builds the grid column by column, finds lights for all models, builds the ground and
        /// registers with ExtraGround. A second call adds another set of models to modelList and
        /// another 78 to leftCount.
        /// </summary>
        public void Create()
        {
            CellArray = new Cell[CellCountX, CellCountY];

            bool doAlt = false;

            float X = startX;
            for (int x = 0; x < CellCountX; x++)
            {
                float Y = CellFloor.Y;
                // Odd columns start hei1 lower, giving the stagger; column 1 starts at X =
                // 1082.687 + 6.7933068 = 1089.4803068 and Y = -315.55 - 2.2644355 = -317.8144355.
                if (doAlt)
                    Y -= hei1;
                for (int y = 0; y < CellCountY; y++)
                {
                    CellArray[x, y] = new Cell(this);
                    CellArray[x, y].Pos = new Vector2(X, Y);

                    // Model and Centre sit in the middle of the hexagon: width/2 right of Pos.X
                    // and hei1 less than Pos.Y.
                    Vector3 pos = new Vector3(CellArray[x, y].Pos, 0.0f);
                    pos.X += width / 2.0f;
                    pos.Y -= hei1;
                    CellArray[x, y].Centre = pos;

                    // Works out to (3.2, 2, 2.2); the model is then rotated 90 degrees about X.
                    Vector3 scale = new Vector3(1.0f, 1.0f, 1.0f) * 2;
                    scale.X *= 1.6f;
                    scale.Z *= 1.1f;
                    StaticInstance Model = new StaticInstance("Blocks/HexagonCell", pos, scale, Quaternion.CreateFromRotationMatrix(Matrix.CreateRotationX(MathHelper.ToRadians(90))));
                    Model.Setup();

                    foreach (Effect e in Model.effects)
                    {
                        e.Parameters["AltTex"].SetValue(IxvaZa.Assets.Manager.Instance.GetTexture("Blocks/HexagonCellCancer"));
                    }

                    leftCount++;

                    modelList.Add(Model);
                    // Rows step a full hexagon height, so row y+1's edge at Y - 2*hei1 is row y's
                    // other flat edge.
                    Y -= hei1 * 2;

                    CellArray[x, y].Alt = doAlt;
                    CellArray[x, y].Model = Model;
                }

                // Both branches advance by wid1 + wid2 = 6.7933068, less than width by one wid2,
                // so adjacent columns interlock.
                if (doAlt)
                    X += (wid1 + wid2);
                else
                    X += (wid1 + wid2);

                doAlt = !doAlt;
            }

            foreach (StaticInstance Model in modelList)
                Model.FindLights();

            CreateGroundList();
            IxvaZa.Map.Manager.Instance.ExtraGround.Add(this);
        }

        /// <summary>
        /// For each intact cancerous tile whose SpreadTimer has expired, infects neighbours, then
        /// runs each tile's own Update. The rows y-1 and y+1 come first; only if neither qualified
        /// does the spread go sideways.
        /// </summary>
        public void Update()
        {
            for (int x = 0; x < CellCountX; x++)
            {
                for (int y = 0; y < CellCountY; y++)
                {
                    if (!(CellArray[x, y].Destroyed) && CellArray[x, y].Cancerous == true)
                    {
                        if (CellArray[x, y].SpreadTimer.Expired)
                        {
                            bool moveAlong = true;
                            if (y > 0 && CellArray[x, y - 1].Destroyed == false && CellArray[x, y - 1].Cancerous == false)
                            {
                                CellArray[x, y - 1].Cancerize();
                                moveAlong = false;
                            }
                            if (y < CellArray.GetUpperBound(1) && CellArray[x, y + 1].Destroyed == false && CellArray[x, y + 1].Cancerous == false)
                            {
                                CellArray[x, y + 1].Cancerize();
                                moveAlong = false;
                            }

                            // A sideways candidate counts only when intact and not yet cancerous;
                            // the "bottom" ones are row y-1 of the adjacent columns.
                            bool leftAvailable = false;
                            bool bottomLeftAvailable = false;
                            if (x > 0)
                            {
                                if (CellArray[x - 1, y].Destroyed == false && CellArray[x - 1, y].Cancerous == false)
                                    leftAvailable = true;
                                if (y > 0 && CellArray[x - 1, y - 1].Destroyed == false && CellArray[x - 1, y - 1].Cancerous == false)
                                    bottomLeftAvailable = true;
                            }

                            bool rightAvailable = false;
                            bool bottomRightAvailable = false;
                            if (x < CellCountX - 1)
                            {
                                if (CellArray[x + 1, y].Destroyed == false && CellArray[x + 1, y].Cancerous == false)
                                    rightAvailable = true;
                                if (y > 0 && CellArray[x + 1, y - 1].Destroyed == false && CellArray[x + 1, y - 1].Cancerous == false)
                                    bottomRightAvailable = true;
                            }

                            if (moveAlong)
                            {
                                // Even columns choose among row y-1 of columns x-1 and x+1, odd
                                // columns among row y, the slanted neighbours used in
                                // CreateGroundList. When both sides qualify a coin toss decides,
                                // and its bounds checks pass because both flags needed them.
                                if ((x % 2 == 0) && (bottomLeftAvailable || bottomRightAvailable))
                                {
                                    if (bottomRightAvailable == true && bottomLeftAvailable == false)
                                    {
                                        CellArray[x + 1, y - 1].Cancerize();
                                    }
                                    else if (bottomRightAvailable == false && bottomLeftAvailable)
                                    {
                                        CellArray[x - 1, y - 1].Cancerize();
                                    }
                                    else
                                    {
                                        int i = rand.Next(2);
                                        switch (i)
                                        {
                                            case 0:
                                                if (x > 0)
                                                    CellArray[x - 1, y - 1].Cancerize();
                                                break;
                                            case 1:
                                                if (x < CellCountX - 1)
                                                    CellArray[x + 1, y - 1].Cancerize();
                                                break;
                                        }
                                    }
                                }
                                else if ((x % 2 == 1) && (leftAvailable || rightAvailable))
                                {
                                    if (rightAvailable == true && leftAvailable == false)
                                    {
                                        CellArray[x + 1, y].Cancerize();
                                    }
                                    else if (rightAvailable == false && leftAvailable)
                                    {
                                        CellArray[x - 1, y].Cancerize();
                                    }
                                    else
                                    {
                                        int i = rand.Next(2);
                                        switch (i)
                                        {
                                            case 0:
                                                if (x > 0)
                                                    CellArray[x - 1, y].Cancerize();
                                                break;
                                            case 1:
                                                if (x < CellCountX - 1)
                                                    CellArray[x + 1, y].Cancerize();
                                                break;
                                        }
                                    }
                                }
                                else
                                {
                                    // When the column's own pair has no candidate, one of four
                                    // directions is picked at random; at a grid edge the pick does
                                    // nothing this frame, and on an already cancerous tile
                                    // Cancerize changes nothing.
                                    int j = rand.Next(4);
                                    switch (j)
                                    {
                                        case 0:
                                            if (x > 0)
                                                CellArray[x - 1, y].Cancerize();
                                            break;
                                        case 1:
                                            if (x < CellCountX - 1)
                                                CellArray[x + 1, y].Cancerize();
                                            break;
                                        case 2:
                                            if (y < CellCountY - 1)
                                                CellArray[x, y + 1].Cancerize();
                                            break;
                                        case 3:
                                            if (y > 0)
                                                CellArray[x, y - 1].Cancerize();
                                            break;
                                    }
                                }
                            }
                        }
                    }
                
                    // Runs for every tile, destroyed ones included, after its spread check.
                    CellArray[x, y].Update();
                }
            }
        }

        /// <summary>
        /// Each rebuild replaces the list instead of changing it, so a caller holding an earlier
        /// list keeps the old grounds.
        /// </summary>
        public List<Ground> GroundList
        {
            get { return groundList; }
        }

        public List<Ground> WallList
        {
            get { return wallList; }
        }

        public void Draw()
        {

        }

        List<StaticInstance> modelList = new List<StaticInstance>();
        /// <summary>
        /// Models in creation order, column by column.
        /// </summary>
        public List<StaticInstance> StaticModelList
        {
            get { return modelList; }
        }

        public List<Cell> CellList = new List<Cell>();

        /// <summary>
        /// Writes three items per tile in column-major order, [0,0], [0,1] through [12,5]:
        /// Cancerous, Destroyed, then the turn timer's own data. ReadStream reads in exactly this
        /// order; with no grid nothing is written.
        /// </summary>
        public void Serialize(BinaryWriter stream)
        {
            if (CellArray != null)
            {
                Cell c;
                for (int i = CellArray.GetLowerBound(0); i <= CellArray.GetUpperBound(0); i++)
                    for (int j = CellArray.GetLowerBound(1); j <= CellArray.GetUpperBound(1); j++)
                    {
                        c = CellArray[i, j];
                        stream.Write(c.Cancerous);
                        stream.Write(c.Destroyed);
                        c.CancerTurnTimer.Serialize(stream);
                    }
            }
        }

        /// <summary>
        /// Expects the grid from Create and data written by Serialize; with no grid nothing is read
        /// and the stream position is unchanged.
        /// </summary>
        public void ReadStream(BinaryReader stream)
        {
            if (CellArray != null)
            {
                Cell c;
                for (int i = CellArray.GetLowerBound(0); i <= CellArray.GetUpperBound(0); i++)
                    for (int j = CellArray.GetLowerBound(1); j <= CellArray.GetUpperBound(1); j++)
                    {
                        c = CellArray[i, j];
                        c.Cancerous = stream.ReadBoolean();
                        if (c.Cancerous == false)
                            c.Model.blend = 0f;
                        else
                            c.Model.blend = 1f;
                        // The tile shows as the flag says and the ground is rebuilt below;
                        // neither leftCount nor Lives is restored.
                        c.Destroyed = stream.ReadBoolean();
                        // Alpha 0 hides a destroyed tile as HandleCollision does.
                        c.Model.Alpha = c.Destroyed ? 0 : 1;
                        c.CancerTurnTimer.ReadStream(stream);
                    }
                // One rebuild after every flag is read gives ground for the restored layout and
                // moves anchored entities onto it.
                CreateGroundList();
            }
        }
    }
}
