using System.Collections.Generic;

namespace IxvaZa.Graphics
{
    /// <summary>
    /// The light slots of one effect, addressed by slot index.
    /// </summary>
    public class PointLightCollection
    {
        private readonly List<PointLight> lights;

        public PointLightCollection(List<PointLight> lights)
        {
            this.lights = lights;
        }

        public PointLight this[int index]
        {
            get { return lights[index]; }
        }
    }
}
