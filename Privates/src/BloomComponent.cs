using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Privates
{
    /// <summary>
    /// Strengths of the bloom pass. The level rewrites the two saturations every frame from its
    /// light level.
    /// </summary>
    public class BloomSettings
    {
        /// <summary>
        /// Only pixels brighter than this (0 to 1) take part in the bloom.
        /// </summary>
        public float BloomThreshold = 0.25f;

        /// <summary>
        /// Spread of the Gaussian blur applied to the bright pixels.
        /// </summary>
        public float BlurAmount = 4;

        public float BloomIntensity = 1.25f;
        public float BaseIntensity = 1;
        public float BloomSaturation = 1;
        public float BaseSaturation = 1;
    }

    /// <summary>
    /// Post-process drawn after the scene: the bright parts of the back buffer are extracted into a
    /// half-size target, blurred across and then down, and added back over the scene.
    /// </summary>
    public class BloomComponent : DrawableGameComponent
    {
        /// <summary>
        /// Number of taps of the Gaussian blur shaders, the centre tap and pairs on either side.
        /// </summary>
        public const int SampleCount = 15;

        public BloomSettings Settings = new BloomSettings();

        SpriteBatch spriteBatch;
        Effect bloomExtractEffect;
        Effect bloomCombineEffect;
        Effect gaussianBlurEffect;
        ResolveTexture2D resolveTarget;
        RenderTarget2D renderTarget1;
        RenderTarget2D renderTarget2;
        int width;
        int height;

        public BloomComponent(Game game)
            : base(game)
        {
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);

            bloomExtractEffect = Game.Content.Load<Effect>("Effects/BloomExtract");
            bloomCombineEffect = Game.Content.Load<Effect>("Effects/BloomCombine");
            gaussianBlurEffect = Game.Content.Load<Effect>("Effects/GaussianBlur");

            PresentationParameters pp = GraphicsDevice.PresentationParameters;
            resolveTarget = new ResolveTexture2D(GraphicsDevice, pp.BackBufferWidth, pp.BackBufferHeight, 1, SurfaceFormat.Color);

            // The bloom is blurred at half size: cheaper, and the blur spreads twice as far.
            width = pp.BackBufferWidth / 2;
            height = pp.BackBufferHeight / 2;
            renderTarget1 = new RenderTarget2D(GraphicsDevice, width, height, 1, SurfaceFormat.Color, pp.MultiSampleType, pp.MultiSampleQuality);
            renderTarget2 = new RenderTarget2D(GraphicsDevice, width, height, 1, SurfaceFormat.Color, pp.MultiSampleType, pp.MultiSampleQuality);
        }

        public override void Draw(GameTime gameTime)
        {
            GraphicsDevice.ResolveBackBuffer(resolveTarget);

            bloomExtractEffect.Parameters["BloomThreshold"].SetValue(Settings.BloomThreshold);
            DrawQuad(resolveTarget, renderTarget1, bloomExtractEffect);

            SetGaussianBlurParameters(gaussianBlurEffect, 1.0f / width, 0, Settings.BlurAmount);
            DrawQuad(renderTarget1.GetTexture(), renderTarget2, gaussianBlurEffect);

            SetGaussianBlurParameters(gaussianBlurEffect, 0, 1.0f / height, Settings.BlurAmount);
            DrawQuad(renderTarget2.GetTexture(), renderTarget1, gaussianBlurEffect);

            bloomCombineEffect.Parameters["BloomIntensity"].SetValue(Settings.BloomIntensity);
            bloomCombineEffect.Parameters["BaseIntensity"].SetValue(Settings.BaseIntensity);
            bloomCombineEffect.Parameters["BloomSaturation"].SetValue(Settings.BloomSaturation);
            bloomCombineEffect.Parameters["BaseSaturation"].SetValue(Settings.BaseSaturation);

            // The combine shader reads the blurred bloom as the sprite texture and the untouched
            // scene from sampler 1.
            GraphicsDevice.Textures[1] = resolveTarget;
            Viewport viewport = GraphicsDevice.Viewport;
            DrawQuad(renderTarget1.GetTexture(), viewport.Width, viewport.Height, bloomCombineEffect);
        }

        void DrawQuad(Texture2D texture, RenderTarget2D renderTarget, Effect effect)
        {
            GraphicsDevice.SetRenderTarget(0, renderTarget);
            DrawQuad(texture, width, height, effect);
            GraphicsDevice.SetRenderTarget(0, null);
        }

        void DrawQuad(Texture2D texture, int quadWidth, int quadHeight, Effect effect)
        {
            spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Immediate, SaveStateMode.SaveState);
            effect.Begin();
            effect.CurrentTechnique.Passes[0].Begin();
            spriteBatch.Draw(texture, new Rectangle(0, 0, quadWidth, quadHeight), Color.White);
            spriteBatch.End();
            effect.CurrentTechnique.Passes[0].End();
            effect.End();
        }

        /// <summary>
        /// Fills a Gaussian blur shader's SampleWeights and SampleOffsets for one direction: the
        /// centre tap, then pairs of taps at ±(1.5, 3.5, 5.5, ...) texels of (dx, dy), each pair
        /// weighted by the Gaussian of spread theta; the weights are scaled to add up to 1.
        /// </summary>
        public static void SetGaussianBlurParameters(Effect effect, float dx, float dy, float theta)
        {
            EffectParameter weights = effect.Parameters["SampleWeights"];
            EffectParameter offsets = effect.Parameters["SampleOffsets"];

            float[] sampleWeights = new float[SampleCount];
            Vector2[] sampleOffsets = new Vector2[SampleCount];

            sampleWeights[0] = ComputeGaussian(0, theta);
            sampleOffsets[0] = Vector2.Zero;
            float totalWeights = sampleWeights[0];

            for (int i = 0; i < SampleCount / 2; i++)
            {
                float weight = ComputeGaussian(i + 1, theta);
                sampleWeights[i * 2 + 1] = weight;
                sampleWeights[i * 2 + 2] = weight;
                totalWeights += weight * 2;

                // Sampling between two texels lets the bilinear filter average both in one tap.
                Vector2 delta = new Vector2(dx, dy) * (i * 2 + 1.5f);
                sampleOffsets[i * 2 + 1] = delta;
                sampleOffsets[i * 2 + 2] = -delta;
            }

            for (int i = 0; i < SampleCount; i++)
            {
                weights.Elements[i].SetValue(sampleWeights[i] / totalWeights);
                offsets.Elements[i].SetValue(sampleOffsets[i]);
            }
        }

        static float ComputeGaussian(float n, float theta)
        {
            return (float)((1.0 / Math.Sqrt(2 * Math.PI * theta)) * Math.Exp(-(n * n) / (2 * theta * theta)));
        }
    }
}
