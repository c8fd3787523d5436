using System.Collections.Generic;
using IxvaZa.Map;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IxvaZa.Graphics
{
    /// <summary>
    /// Lights a shader of its own (one with a "lights" array of twelve slots, like the skinned
    /// model shader) around one point: FindLights picks the scene lights that reach the point,
    /// brightest first, and PrepareLights uploads them with the frame's lights before a draw.
    /// </summary>
    public class LightShaderModule
    {
        public const int MaxLights = 12;

        /// <summary>
        /// Scene lights are fixed, so at most this many are kept; the remaining slots are left
        /// for the frame's lights.
        /// </summary>
        public const int MaxSceneLights = 5;

        private readonly Effect effect;
        private readonly PointLightCollection slots;
        private readonly List<FrameLight> found = new List<FrameLight>();

        public Vector3 Position;

        public LightShaderModule(Effect effect, Vector3 position)
        {
            this.effect = effect;
            Position = position;

            EffectParameter lightArray = effect.Parameters["lights"];
            List<PointLight> lights = new List<PointLight>(MaxLights);
            for (int i = 0; i < MaxLights; i++)
            {
                lights.Add(new PointLight(lightArray.Elements[i]));
            }
            slots = new PointLightCollection(lights);
        }

        /// <summary>
        /// A light scores its mean colour times how far inside its range (Intensity) the point
        /// is: 1 at the light, 0 at the edge. Lights that do not reach the point are skipped.
        /// </summary>
        public void FindLights()
        {
            found.Clear();
            List<float> scores = new List<float>();

            foreach (FrameLight light in IxvaZa.Map.Manager.Instance.SceneLights)
            {
                if (light.Intensity <= 0)
                {
                    continue;
                }
                float reach = 1f - (light.Position - Position).Length() / light.Intensity;
                if (reach <= 0)
                {
                    continue;
                }
                float score = (light.Color.X + light.Color.Y + light.Color.Z) / 3f * reach;

                int at = 0;
                while (at < scores.Count && scores[at] >= score)
                {
                    at++;
                }
                if (at >= MaxSceneLights)
                {
                    continue;
                }
                scores.Insert(at, score);
                found.Insert(at, light);
                if (found.Count > MaxSceneLights)
                {
                    scores.RemoveAt(MaxSceneLights);
                    found.RemoveAt(MaxSceneLights);
                }
            }
        }

        /// <summary>
        /// Writes the lights found last, then this frame's lights, into the shader's slots, and
        /// tells it how many are in use.
        /// </summary>
        public void PrepareLights()
        {
            int count = 0;
            foreach (FrameLight light in found)
            {
                Write(count++, light);
            }
            foreach (FrameLight light in IxvaZa.Map.Manager.Instance.LightsForFrame)
            {
                if (count >= MaxLights)
                {
                    break;
                }
                Write(count++, light);
            }
            effect.Parameters["numLights"].SetValue(count);
        }

        private void Write(int slot, FrameLight light)
        {
            slots[slot].Position = light.Position;
            slots[slot].Normal = light.Normal;
            slots[slot].Color = light.Color;
            slots[slot].Type = light.Type;
            slots[slot].Intensity = light.Intensity;
        }
    }
}
