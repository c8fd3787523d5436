/*
 * A script node that drives the shared camera singleton in one of two ways. It either pans the
 * game camera offset to a fixed vector, or switches to Preferred mode and pans toward a named
 * camera target (or, with no target, from the preferred position). The constructors choose the
 * path through MainCameraOffset, Camera and Wait. Process sets up the camera fields and the pan
 * timer while the base node's Processed flag is false, then returns Finished once the timer has
 * expired or Wait is false. DoQuickRun performs the same setup and steps the camera in fixed
 * frames until the timer stops.
 */
using IxvaZa.Graphics;
using Microsoft.Xna.Framework;
using IxvaZa.Assets;
using AGX;
using System.Xml;
using KiloWatt;

namespace Privates.AGXNodes
{
    public class CameraNode : BaseNode
    {
        /// <summary>
        /// When true, Process and DoQuickRun ignore Camera and CameraNodeType and work on the game
        /// camera offset instead, using MainCameraOffsetVec as the pan's target offset.
        /// </summary>
        public bool MainCameraOffset;
        public Vector3 MainCameraOffsetVec;
        public CameraTarget Camera;
        public CameraNodeType CameraNodeType;
        /// <summary>
        /// Copied into the pan timer's MillisecondsUntilExpire each time the pan is started.
        /// </summary>
        public float PanTimeMilli;
        /// <summary>
        /// Copied into the pan timer's MillisecondsUntilStart; only the four-argument constructor
        /// sets it, and Xml neither writes nor reads it, so other nodes start their pan with a zero
        /// delay.
        /// </summary>
        public float PanTimeMilliDelay;
        /// <summary>
        /// When false, Process returns Finished on its first call right after starting the pan, so
        /// the script moves on while the camera is still moving.
        /// </summary>
        public bool Wait = true;

        /// <summary>
        /// The check only shows an error box; the lookup below runs either way.
        /// </summary>
        public CameraNode(string camera, float panTimeMilli)
        {
            if (!IxvaZa.Graphics.Camera.Instance.CameraTargetMap.ContainsKey(camera))
            {
                System.Windows.Forms.MessageBox.Show("There is no such Camera as: " + camera, "Error!", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }

            Camera = IxvaZa.Graphics.Camera.Instance.CameraTargetMap[camera];
            PanTimeMilli = panTimeMilli;
            CameraNodeType = CameraNodeType.Pan;
        }

        /// <summary>
        /// Offset constructors leave Camera null and CameraNodeType at its default value; this one
        /// also turns Wait off, unlike the three-argument overload.
        /// </summary>
        public CameraNode(Vector3 Offset, float panTimeMilli)
        {
            MainCameraOffsetVec = Offset;
            PanTimeMilli = panTimeMilli;
            MainCameraOffset = true;
            Wait = false;
        }

        public CameraNode(Vector3 Offset, float panTimeMilli, bool bWait)
        {
            MainCameraOffsetVec = Offset;
            PanTimeMilli = panTimeMilli;
            MainCameraOffset = true;
            Wait = bWait;
        }

        public CameraNode(string camera, float panTimeMilli, bool bWait)
        {
            if (!IxvaZa.Graphics.Camera.Instance.CameraTargetMap.ContainsKey(camera))
            {
                System.Windows.Forms.MessageBox.Show("There is no such Camera as: " + camera, "Error!", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }

            Camera = IxvaZa.Graphics.Camera.Instance.CameraTargetMap[camera];
            PanTimeMilli = panTimeMilli;
            CameraNodeType = CameraNodeType.Pan;
            Wait = bWait;
        }

        public CameraNode(string camera, float panTimeMilli, float delayBeforeStart, bool bWait)
        {
            if (!IxvaZa.Graphics.Camera.Instance.CameraTargetMap.ContainsKey(camera))
            {
                System.Windows.Forms.MessageBox.Show("There is no such Camera as: " + camera, "Error!", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
            PanTimeMilliDelay = delayBeforeStart;
            Camera = IxvaZa.Graphics.Camera.Instance.CameraTargetMap[camera];
            PanTimeMilli = panTimeMilli;
            CameraNodeType = CameraNodeType.Pan;
            Wait = bWait;
        }

        /// <summary>
        /// PanTimeMilli stays zero here, and neither Process nor DoQuickRun reads CameraNodeType,
        /// so a Cut runs through the same Preferred setup with a zero-length timer.
        /// </summary>
        public CameraNode(string camera)
        {            
            if (!IxvaZa.Graphics.Camera.Instance.CameraTargetMap.ContainsKey(camera))
            {
                System.Windows.Forms.MessageBox.Show("There is no such Camera as: " + camera, "Error!", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }

            Camera = IxvaZa.Graphics.Camera.Instance.CameraTargetMap[camera];            
            CameraNodeType = CameraNodeType.Cut;
        }
        /// <summary>
        /// With Camera null, the Preferred branch copies PrefPosition into PrefPositionStart before
        /// the pan starts, and Xml leaves out the Camera element.
        /// </summary>
        public CameraNode(float panTimeMilli)
        {
            PanTimeMilli = panTimeMilli;
            Camera = null;
            CameraNodeType = CameraNodeType.Pan;
        }

        public CameraNode(float panTimeMilli, bool bWait)
        {
            PanTimeMilli = panTimeMilli;
            Camera = null;
            CameraNodeType = CameraNodeType.Pan;
            Wait = bWait;
        }        

        /// <summary>
        /// The target name (when there is one), the type and PanTimeMilli are written.
        /// </summary>
        public override string Xml
        {
            get
            {
                // Elements are appended after the base node's XML with no wrapper;
                // PanTimeMilli.ToString here and Convert.ToSingle in LoadFromXml both use the
                // current culture's number format.
                string s = base.Xml;
                if (Camera != null)
                {
                    s += "<Camera>";
                    s += Camera.Name;
                    s += "</Camera>";
                }
                s += "<PanTimeMilli>";
                s += PanTimeMilli.ToString();
                s += "</PanTimeMilli>";
                s += "<Type>";
                s += CameraNodeType.ToString();
                s += "</Type>";
                return s;
            }
        }
        public override void  LoadFromXml(System.Xml.XmlNode node)
        {
            base.LoadFromXml(node);
            // Child elements are matched by name in any order, and a missing element leaves that
            // field unchanged; Wait, the offset fields and the delay are never restored from XML.
            foreach(System.Xml.XmlNode n in node)
            {
                if (n.Name == "Camera")
                {
                    // The name is looked up without the ContainsKey check the constructors make.
                    Camera = IxvaZa.Graphics.Camera.Instance.CameraTargetMap[n.InnerText];
                }
                if (n.Name == "Type")
                {
                    CameraNodeType = (CameraNodeType)System.Enum.Parse(typeof (CameraNodeType), n.InnerText);
                }
                if (n.Name == "PanTimeMilli")
                {
                    PanTimeMilli = System.Convert.ToSingle(n.InnerText);
                }
            }
        }

        public override void  DoQuickRun()
        {
            // The offset branch puts the camera in Game mode with no target and places it 10 units
            // along Z from the captain's position before the stepping loop.
            if (MainCameraOffset)
            {
                IxvaZa.Graphics.Camera.Instance.GameCameraPanOffset = MainCameraOffsetVec;
                IxvaZa.Graphics.Camera.Instance.Target = null;
                IxvaZa.Graphics.Camera.Instance.Mode = CameraMode.Game;                
                IxvaZa.Graphics.Camera.Instance.CameraPanTimer.Reset();
                IxvaZa.Graphics.Camera.Instance.Position = Captain.Get().Instance.Position + new Vector3(0, 0, 10);
            }
            else 
            {
                IxvaZa.Graphics.Camera.Instance.Mode = CameraMode.Preferred;
                IxvaZa.Graphics.Camera.Instance.Target = Camera;
                if (Camera == null)
                {
                    IxvaZa.Graphics.Camera.Instance.PrefPositionStart = IxvaZa.Graphics.Camera.Instance.PrefPosition;
                }
                IxvaZa.Graphics.Camera.Instance.PanStartPosition = IxvaZa.Graphics.Camera.Instance.Position;
                IxvaZa.Graphics.Camera.Instance.PanStartNormal = IxvaZa.Graphics.Camera.Instance.LastNorm;
                IxvaZa.Graphics.Camera.Instance.GameCameraPanStartOffset = IxvaZa.Graphics.Camera.Instance.GameCameraPanOffset;
                IxvaZa.Graphics.Camera.Instance.GameCameraPanTargetOffset = IxvaZa.Graphics.Camera.Instance.GameCameraPanOffset;
                IxvaZa.Graphics.Camera.Instance.CameraPanTimer.MillisecondsUntilStart = PanTimeMilliDelay;
                IxvaZa.Graphics.Camera.Instance.CameraPanTimer.MillisecondsUntilExpire = PanTimeMilli;
                IxvaZa.Graphics.Camera.Instance.CameraPanTimer.Start();
            }

            // Each pass feeds the camera and the timer the same GameTime of 166667 ticks (166667 ×
            // 100 ns ≈ 16.7 ms, one 60 Hz frame). The do-while always runs at least one step
            // before checking Running.
            do
            {
                IxvaZa.Graphics.Camera.Instance.Update(new GameTime(new System.TimeSpan(166667), new System.TimeSpan(166667), new System.TimeSpan(166667), new System.TimeSpan(166667)));
                IxvaZa.Graphics.Camera.Instance.CameraPanTimer.ManualUpdate(new GameTime(new System.TimeSpan(166667), new System.TimeSpan(166667), new System.TimeSpan(166667), new System.TimeSpan(166667)));
            }
            while (IxvaZa.Graphics.Camera.Instance.CameraPanTimer.Running);
            // After stepping, X and Y snap to PrefPosition while Z keeps the value the loop left.
            IxvaZa.Graphics.Camera.Instance.Position = new Vector3(IxvaZa.Graphics.Camera.Instance.PrefPosition.X, IxvaZa.Graphics.Camera.Instance.PrefPosition.Y, IxvaZa.Graphics.Camera.Instance.Position.Z);
        }

        public override NodeActionData Process()
        {
            // Processed is not set in this method, so the setup below repeats on every call until
            // the base node marks it.
            if (!Processed)
            {
                if (MainCameraOffset)
                {
                    // The mode changes to GameCamPanOnly only from Game, or from Preferred once
                    // the script has been skipped; any other mode is left as it is.
                    if (IxvaZa.Graphics.Camera.Instance.Mode == CameraMode.Game || (IxvaZa.Graphics.Camera.Instance.Mode == CameraMode.Preferred && Script.HasSkipped ))
                    {
                        IxvaZa.Graphics.Camera.Instance.Mode = CameraMode.GameCamPanOnly;                        
                    }
                    IxvaZa.Graphics.Camera.Instance.CameraPanTimer.MillisecondsUntilStart = PanTimeMilliDelay;
                    IxvaZa.Graphics.Camera.Instance.CameraPanTimer.MillisecondsUntilExpire = PanTimeMilli;
                    IxvaZa.Graphics.Camera.Instance.CameraPanTimer.Start();
                    // The current offset is recorded as the start and MainCameraOffsetVec as the
                    // end, together with the current position and normal, so the camera has both
                    // ends of the pan.
                    IxvaZa.Graphics.Camera.Instance.GameCameraPanStartOffset = IxvaZa.Graphics.Camera.Instance.GameCameraPanOffset;
                    IxvaZa.Graphics.Camera.Instance.GameCameraPanTargetOffset = MainCameraOffsetVec;
                    IxvaZa.Graphics.Camera.Instance.PanStartPosition = IxvaZa.Graphics.Camera.Instance.Position;
                    IxvaZa.Graphics.Camera.Instance.PanStartNormal = IxvaZa.Graphics.Camera.Instance.LastNorm;
                    IxvaZa.Graphics.Camera.Instance.Target = null;
                }
                else
                {
                    IxvaZa.Graphics.Camera.Instance.Mode = CameraMode.Preferred;
                    IxvaZa.Graphics.Camera.Instance.Target = Camera;
                    if (Camera == null)
                    {
                        IxvaZa.Graphics.Camera.Instance.PrefPositionStart = IxvaZa.Graphics.Camera.Instance.PrefPosition;
                    }
                    IxvaZa.Graphics.Camera.Instance.PanStartPosition = IxvaZa.Graphics.Camera.Instance.Position;
                    IxvaZa.Graphics.Camera.Instance.PanStartNormal = IxvaZa.Graphics.Camera.Instance.LastNorm;
                    // Start and target offsets are both set to the current offset, so the offset
                    // stays fixed while the camera pans toward the target.
                    IxvaZa.Graphics.Camera.Instance.GameCameraPanStartOffset = IxvaZa.Graphics.Camera.Instance.GameCameraPanOffset;
                    IxvaZa.Graphics.Camera.Instance.GameCameraPanTargetOffset = IxvaZa.Graphics.Camera.Instance.GameCameraPanOffset;
                    IxvaZa.Graphics.Camera.Instance.CameraPanTimer.MillisecondsUntilStart = PanTimeMilliDelay;
                    IxvaZa.Graphics.Camera.Instance.CameraPanTimer.MillisecondsUntilExpire = PanTimeMilli;
                    IxvaZa.Graphics.Camera.Instance.CameraPanTimer.Start();
                }
            }

            // Checked on every call, including the first. For example, with Wait true and
            // PanTimeMilli 500, the node returns Waiting until the timer reports Expired.
            if ((IxvaZa.Graphics.Camera.Instance.CameraPanTimer.Expired || !Wait))
            {
                return new NodeActionData(NodeAction.Finished);
            }

            return new NodeActionData(NodeAction.Waiting);
        }
    }
}
