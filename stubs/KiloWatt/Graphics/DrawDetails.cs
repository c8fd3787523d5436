// Stand-in for the KiloWatt library: DrawDetails, the per-draw settings handed to ModelDraw.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace KiloWatt.Base.Graphics
{
    public class DrawDetails
    {
        public GraphicsDevice dev;
        public Matrix world;
        public Matrix worldView;
        public Matrix projection;
        public Vector3 eyePosition;
        public Vector3 lightAmbient;
        public Vector4 colourAdd;
        public Vector3 ColouriseColor;
        public float ColouriseFactor;
        public bool Colourise;
        public float Alpha;
        public bool Visible;
        public bool usePixelShader3;
        public bool specularEnabled;
        public bool FogEnabled;
        public bool nolighting;
        public bool nooutlines;
        public EnabledLights EnabledLights;
        public List<PointLightSpec> PointLights = new List<PointLightSpec>();
    }
}
