/*
 * Shakes the camera as one step of a node script. While the node is not yet marked processed, it
 * passes the intensity, duration in seconds and speed to the shared camera instance, and it
 * returns Move on every call.
 */
namespace Privates.AGXNodes
{
    public class CameraShakeNode : AGX.BaseNode
    {
        public float Intensity;
        private float ShakeSpeed;
        public float seconds = 30.0f;
        public CameraShakeNode(float intensity, float seconds, float speed)
        {
           this.seconds = seconds;
           Intensity = intensity;
           ShakeSpeed = speed;
        }

        public override AGX.NodeActionData Process()
        {
            if (!Processed)
            {
                IxvaZa.Graphics.Camera.Instance.CamShake(Intensity, seconds, ShakeSpeed);
            }
            return new AGX.NodeActionData(AGX.NodeAction.Move);
        }
    }
}
