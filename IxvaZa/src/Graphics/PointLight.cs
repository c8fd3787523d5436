/*
 * Wraps one light structure inside an effect so its members can be set as properties. The
 * constructor looks up the position, color, normal, type and LightRadius members once. Each setter
 * writes to the effect only when the value differs from the one it last wrote, while each getter
 * reads straight back from the effect.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace IxvaZa.Graphics
{
    public class PointLight : IPointLight
    {
        EffectParameter positionParam, colorParam, normalParam, typeParam, intensityParam;

        /// <summary>
        /// Shadow copies of the last values written. Position, color and normal start at zero, and
        /// type and intensity start at -1, so a first assignment equal to those starting values is
        /// not sent to the effect.
        /// </summary>
        Vector3 lastPos = Vector3.Zero;
        Vector3 col = Vector3.Zero;
        Vector3 normal = Vector3.Zero;
        int type = -1;
        float intens = -1;

        public Vector3 Position
        {
            get { return positionParam.GetValueVector3(); }
            set
            {
                if (lastPos != value)
                {
                    lastPos = value;
                    positionParam.SetValue(value);
                }
            }
        }

        public Vector3 Color
        {
            get { return colorParam.GetValueVector3();  }
            set
            {
                if (col != value)
                {
                    col = value;
                    colorParam.SetValue(value);
                }
            }
        }

        public Vector3 Normal
        {
            get { return normalParam.GetValueVector3(); }
            set
            {
                // Only X is checked: a normal whose X is NaN is ignored, and the previous normal
                // stays in the effect.
                if (normal != value && !float.IsNaN(value.X)) //check for NaN, bad normal
                {
                    normal = value;
                    normalParam.SetValue(value);
                }
            }
        }

        public PointLight(EffectParameter lightStructParameter)
        {
            CacheEffectParams(lightStructParameter);
        }

        public int Type
        {
            get { return typeParam.GetValueInt32(); }
            set
            {
                if (type != value)
                {
                    type = value;
                    typeParam.SetValue(value);
                }
            }
        }

        public float Intensity
        {
            get { return intensityParam.GetValueSingle(); }
            set
            {
                if (intens != value)
                {
                    intens = value;
                    intensityParam.SetValue(value);
                }
            }
        }

        void CacheEffectParams(EffectParameter lightStructParameter)
        {
            positionParam = lightStructParameter.StructureMembers["position"];
            colorParam = lightStructParameter.StructureMembers["color"];
            normalParam = lightStructParameter.StructureMembers["normal"];
            typeParam = lightStructParameter.StructureMembers["type"];
            // The Intensity property is backed by the structure member named LightRadius.
            intensityParam = lightStructParameter.StructureMembers["LightRadius"];
        }
    }
}
