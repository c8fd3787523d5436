/*
 * A 2D particle effect with fixed settings: at most 12 particles emitted at 12 per second inside a
 * fixed rectangle. Each particle lives 120 ms, scales linearly from 0.2 to 0.5, and keeps full
 * colour throughout. DrawReplace draws the live particles with a texture fetched by name in place
 * of the one set here, shifted by an offset.
 */
using IxvaZa.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using KiloWatt;
using IxvaZa.Assets;
namespace Privates.Frontend
{
    public class SplatsParticle : ParticleSystem2D
    {                
        public override void SetupEffect()
        {
            this.Settings.Invincible = true;
            this.Settings.EmitsPerSecond = 12;
            this.Settings.Texture = IxvaZa.Assets.Manager.Instance.GetTexture("Frontend/FE_SpunkSplat256");
            this.Position = new Vector2(400, 100);
            this.Settings.LifeMilli = 120;
            this.Settings.StartSize = new Vector2(.20f, .20f);
            this.Settings.EndSize = new Vector2(.50f, .50f);
            this.Settings.SizeRand = 0;
            this.Settings.CurveMode = Curve.Linear;
            this.Settings.StartCol = Vector4.One;
            this.Settings.EndCol = Vector4.One;
            this.Settings.EmitRect = new Rectangle(240, 60, 320, 50);
            this.Settings.MaxParticles = 12;
        }

        public void DrawReplace(SpriteBatch batch, string s, Vector2 dif)
        {
            int i;
            Particle p;
            Rectangle r = new Rectangle();
            for (i = this.ActiveParticles.Count - 1; i >= 0; i--)
            {
                p = this.ActiveParticles[i];
                Color c = new Color(p.Col);

                r.X = (int)p.Pos.X;
                r.Y = (int)p.Pos.Y;
                r.X += (int)dif.X;
                r.Y += (int)dif.Y;
                // The size and the centre origin come from the particle's own texture, not the
                // replacement, so the replacement is stretched into that rectangle; for example, a
                // 100-pixel-wide texture at scale 0.2 gives a 20-pixel-wide rectangle.
                r.Width = (int)(p.Texture.Width * p.Size.X);
                r.Height = (int)(p.Texture.Height * p.Size.Y);
                batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture(s), r, null, c, p.Rotation,
                    new Vector2(p.Texture.Width / 2, p.Texture.Height / 2), SpriteEffects.None, 1);
            }
        }
    }    
}
