/*
 * Draws a static model with its own lighting effect per mesh part and picks scene lights for it.
 * Constructors load the model, give each mesh part a SkinnedModelBasicEffect that keeps the part's
 * diffuse texture, and, for placed instances, compute an enlarged bounding box. FindLights ranks
 * the scene lights against the box centre, uploads up to five as static point lights and records
 * their count; Draw then adds the frame's dynamic lights after them. Update must run before Draw
 * each frame: it builds the world matrix (every tick when following an entity bone) and clears
 * Drawn, which Draw sets.
 */
using System;
using System.Collections.Generic;
using KiloWatt.Base.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IxvaZa.Assets;
using IxvaZa.Collision;
using IxvaZa.Entities;
using IxvaZa.Map;

namespace IxvaZa.Graphics
{
	public class StaticInstance : IDrawable
	{
		/// <summary>
		/// Six ranking slots for FindLights, best light first; an entry counts only while its
		/// Initialised flag is set.
		/// </summary>
		private readonly FrameLight[] bestLights = new FrameLight[6];
		public float Alpha = 1f;
		public float AmbientMultiplier = 1f;
		public bool bAltFrame;
		public bool bDoneLightsOnce;
		public List<Effect> effects = new List<Effect>();
		private bool fog = true;
		public bool FogChanged;
		public Vector3 FogColor;
		public List<Ground> Ground = new List<Ground>();
		public bool HasSpecular = true;
		public int ID;
		public bool Lit = true;
		private float lastAlpha = -1f;
		private Vector3 lastAmbient = - Vector3.One;
		private Vector3 lastEye = Vector3.Zero;
		/// <summary>
		/// Per-part caches indexed like effects; lastLightCount holds the light count last applied,
		/// so Draw can skip resetting EnabledLights when it has not changed.
		/// </summary>
		private bool[] lastLight;
		private int[] lastLightCount;
		private bool lastFog;
		private static Matrix lastWorld;
		private List<FrameLight> LastFrame;
		private readonly BaseEntity ConnectedEntity;
		public Model Model;
		public bool NonOctTree;
		public float OffsetAlongBone;
		public Vector3 Position = Vector3.Zero;
		public Quaternion Rotation;
		public Vector3 Scale = new Vector3(1f, 1f, 1f);
		/// <summary>
		/// Indices into Map.Manager.Instance.SceneLights chosen by FindLights, best first, with -1
		/// marking an empty slot.
		/// </summary>
		public int[] SceneLights = new int[6];
		public float SpecularIntensity = 0.8f;
		public float SpecularPower = 64f;
		public float blend = 0f;
		public bool TexAltOverrideInt = false;
		public static bool TexAltOverride = false;
		public static float TexAltOverrideVal = 0f;
		/// <summary>
		/// Static, so it holds the blend of the part drawn last by any instance; a part's texBlend
		/// is uploaded only when its blend differs from that value.
		/// </summary>
		private static float lastblend;
		private List<FrameLight> ForFrame = new List<FrameLight>();
		public bool first = true;
		private Matrix worldMatrix;
		/// <summary>
		/// Static count of Draw calls that got past the Drawn check; nothing in this class resets
		/// it.
		/// </summary>
		public static int DrawnThisFrame;
		public Vector3 DiffuseColor = Vector3.One;
		/// <summary>
		/// Number of leading point-light slots FindLights filled with static lights; Draw writes
		/// dynamic lights only from this index on.
		/// </summary>
		private int NumStaticLights;

		private readonly int BoneIndex = - 1;
		public bool Drawn;
		public List<Ground> Walls = new List<Ground>();
		/// <summary>
		/// Set by the first Update, so the world matrix is built once for instances that do not
		/// follow a bone.
		/// </summary>
		private bool initialSetup;

		#region Constructors

		public StaticInstance(string modelName, Vector3 Pos, Quaternion orientation, float scaleX, float scaleY,
			float scaleZ)
		{
			Model = Assets.Manager.Instance.GetLightModel(modelName);

			var numSubEffects = 0;
			// Each part gets its own effect wrapping the original, with diffuseMap0 copied across
			// before the part's effect is replaced; effects therefore follows the
			// Meshes-then-MeshParts order that Draw walks with partIndex.
			foreach (var mesh in Model.Meshes) {
				foreach (var part in mesh.MeshParts) {
					effects.Add(new SkinnedModelBasicEffect(Assets.Manager.Instance.GraphicsDevice, part.Effect));
					effects[effects.Count - 1].Parameters["diffuseMap0"]
						.SetValue(part.Effect.Parameters["diffuseMap0"].GetValueTexture2D());
					part.Effect = effects[effects.Count - 1];

					(effects[effects.Count - 1] as SkinnedModelBasicEffect).PixelShader3 = Manager.Instance.Shader3Support;
					(effects[effects.Count - 1] as SkinnedModelBasicEffect).UpdateTechnique();
					(effects[effects.Count - 1] as SkinnedModelBasicEffect).DiffuseMapEnabled = true;
					(effects[effects.Count - 1] as SkinnedModelBasicEffect).LightEnabled = true;
					(effects[effects.Count - 1] as SkinnedModelBasicEffect).Parameters["texBlend"].SetValue(0);

					numSubEffects++;
				}
			}

			// numSubEffects now equals effects.Count, so these caches have one entry per part.
			lastLight = new bool[numSubEffects];
			lastLightCount = new int[numSubEffects];

			Rotation = orientation;
			Position = Pos;
			// The raised position is used both by the bounding box below and by the world matrix
			// that Setup builds later.
			Position.Z += 0.9f;
			Scale = new Vector3(scaleX, scaleY, scaleZ);
			// ComputeBoundingBoxFrom reads Scale, Rotation and Position, so they must be set
			// first.
			BoundingBox = ComputeBoundingBoxFrom(Model);
			var offset = CentrePosition;
			// The box is rebuilt around its own centre with its full size as half-extent, doubling
			// each dimension: min (0,0,0) and max (2,4,6) give centre (1,2,3) and a new box from
			// (-1,-2,-3) to (3,6,9).
			var sub = offset - (BoundingBox.Max - BoundingBox.Min);
			var add = offset + (BoundingBox.Max - BoundingBox.Min);
			BoundingBox = new BoundingBox(sub, add);

			// SetupEffect reads DiffuseColor, SpecularPower, SpecularIntensity and HasSpecular,
			// which still hold their initial values here.
			SetupEffect();

			// The array starts as zeros, which Draw would read as scene light 0, so every slot is
			// marked empty.
			SceneLights[0] = - 1;
			SceneLights[1] = - 1;
			SceneLights[2] = - 1;
			SceneLights[3] = - 1;
			SceneLights[4] = - 1;
			SceneLights[5] = - 1;
		}

		/// <summary>
		/// Same setup as the per-axis constructor, with the scale given as one vector.
		/// </summary>
		public StaticInstance(string ModelName, Vector3 Pos, Vector3 Scale, Quaternion Orientation)
		{
			Model = Assets.Manager.Instance.GetLightModel(ModelName);

			var numSubEffects = 0;
			foreach (var mesh in Model.Meshes) {
				foreach (var part in mesh.MeshParts) {
					effects.Add(new SkinnedModelBasicEffect(Assets.Manager.Instance.GraphicsDevice, part.Effect));
					effects[effects.Count - 1].Parameters["diffuseMap0"]
						.SetValue(part.Effect.Parameters["diffuseMap0"].GetValueTexture2D());
					part.Effect = effects[effects.Count - 1];

					(effects[effects.Count - 1] as SkinnedModelBasicEffect).PixelShader3 = Manager.Instance.Shader3Support;
					(effects[effects.Count - 1] as SkinnedModelBasicEffect).UpdateTechnique();
					(effects[effects.Count - 1] as SkinnedModelBasicEffect).DiffuseMapEnabled = true;
					(effects[effects.Count - 1] as SkinnedModelBasicEffect).LightEnabled = true;
					(effects[effects.Count - 1] as SkinnedModelBasicEffect).Parameters["texBlend"].SetValue(0);

					numSubEffects++;
				}
			}

			lastLight = new bool[numSubEffects];
			lastLightCount = new int[numSubEffects];

			Rotation = Orientation;
			Position = Pos;
			this.Scale = Scale;
			Position.Z += 0.9f;
			BoundingBox = ComputeBoundingBoxFrom(Model);
			var offset = CentrePosition;
			var sub = offset - (BoundingBox.Max - BoundingBox.Min);
			var add = offset + (BoundingBox.Max - BoundingBox.Min);
			BoundingBox = new BoundingBox(sub, add);
			SetupEffect();

			SceneLights[0] = - 1;
			SceneLights[1] = - 1;
			SceneLights[2] = - 1;
			SceneLights[3] = - 1;
			SceneLights[4] = - 1;
			SceneLights[5] = - 1;
		}

		/// <summary>
		/// Bakes the world matrix from the current Scale, Rotation and Position; Update calls this
		/// once, and again each tick for an instance following a bone, and Draw uses the last one.
		/// </summary>
		public void Setup()
		{
			// The zero-degree Z rotation is an identity factor, so the matrix applies scale, then
			// orientation, then translation.
			worldMatrix = Matrix.CreateScale(Scale) *
				Matrix.CreateFromQuaternion(Rotation) *
				Matrix.CreateRotationZ(MathHelper.ToRadians(0)) *
				Matrix.CreateTranslation(Position);

			var transforms = new Matrix[Model.Bones.Count];
			Model.CopyAbsoluteBoneTransformsTo(transforms);
		}

		/// <summary>
		/// Follows a bone of an entity: position, scale and bounding box are not set here, and
		/// SceneLights keeps its zero values because it is not reset to -1; Update places the model
		/// from the bone each tick.
		/// </summary>
		public StaticInstance(string ModelName, BaseEntity Entity, int BoneIndex, float OffsetAlongBone)
		{
			this.OffsetAlongBone = OffsetAlongBone;
			this.ConnectedEntity = Entity;
			this.BoneIndex = BoneIndex;

			Model = Assets.Manager.Instance.GetLightModel(ModelName);

			var numSubEffects = 0;

			foreach (var mesh in Model.Meshes) {
				foreach (var part in mesh.MeshParts) {
					effects.Add(new SkinnedModelBasicEffect(Assets.Manager.Instance.GraphicsDevice, part.Effect));
					effects[effects.Count - 1].Parameters["diffuseMap0"]
						.SetValue(part.Effect.Parameters["diffuseMap0"].GetValueTexture2D());
					part.Effect = effects[effects.Count - 1];

					(effects[effects.Count - 1] as SkinnedModelBasicEffect).PixelShader3 = Manager.Instance.Shader3Support;
					(effects[effects.Count - 1] as SkinnedModelBasicEffect).UpdateTechnique();
					(effects[effects.Count - 1] as SkinnedModelBasicEffect).DiffuseMapEnabled = true;
					(effects[effects.Count - 1] as SkinnedModelBasicEffect).LightEnabled = true;
					(effects[effects.Count - 1] as SkinnedModelBasicEffect).Parameters["texBlend"].SetValue(0);

					numSubEffects++;
				}
			}

			lastLight = new bool[numSubEffects];
			lastLightCount = new int[numSubEffects];

			SetupEffect();
		}

		#endregion

		/// <summary>
		/// Setting Fog always raises FogChanged, even when the value is unchanged; nothing in this
		/// class clears it.
		/// </summary>
		public bool Fog
		{
			get { return fog; }
			set
			{
				fog = value;
				FogChanged = true;
			}
		}

		/// <summary>
		/// Midpoint of BoundingBox: min (0,0,0) and max (2,4,6) give (1,2,3).
		/// </summary>
		public Vector3 CentrePosition
		{
			get
			{
				var pos = BoundingBox.Min;
				pos += (BoundingBox.Max - BoundingBox.Min) / 2;
				return pos;
			}
		}

		public BoundingBox BoundingBox { get; set; }
		public OctreeLeaf FinalLeaf { get; set; }

		public void Draw(GameTime gameTime)
		{
			// Update clears Drawn, so an instance draws at most once between updates.
			if (Drawn == true)
				return;

			// LastFrame ends up referring to this same list, so clearing it here also empties
			// LastFrame.
			ForFrame.Clear();

			var numpl = 0;
			// Static lights from slots 0 to 4 come first, in slot order, matching the point-light
			// slots FindLights filled; slot 5 is not read here.
			if (Map.Manager.Instance.SceneLights.Count > 0) {
				if (this.SceneLights[0] != - 1) {
					ForFrame.Add(Map.Manager.Instance.SceneLights[SceneLights[0]]);
					numpl++;
				}

				if (this.SceneLights[1] != - 1) {
					ForFrame.Add(Map.Manager.Instance.SceneLights[SceneLights[1]]);
					numpl++;
				}

				if (SceneLights[2] != - 1) {
					ForFrame.Add(Map.Manager.Instance.SceneLights[SceneLights[2]]);
					numpl++;
				}

				if (SceneLights[3] != - 1) {
					ForFrame.Add(Map.Manager.Instance.SceneLights[SceneLights[3]]);
					numpl++;
				}

				if (SceneLights[4] != - 1) {
					ForFrame.Add(Map.Manager.Instance.SceneLights[SceneLights[4]]);
					numpl++;
				}
			}

			var numfl = 0;

			// Dynamic lights are appended after the static ones; the cap is tested after each add,
			// so when the list starts below MaxLights it never grows past it.
			foreach (var i in IxvaZa.Map.Manager.Instance.LightsForFrame) {
				ForFrame.Add(i);
				numfl++;

				if (ForFrame.Count >= SkinnedModelBasicEffect.MaxLights)
					break;
			}

			// partIndex follows the constructors' iteration order, so it selects this part's
			// effect and cache entries.
			var partIndex = 0;
			foreach (var mesh in Model.Meshes) {
				foreach (var part in mesh.MeshParts) {
					var basicEffect = effects[partIndex];
					var b = (SkinnedModelBasicEffect)basicEffect;
					b.AmbientLightColor = Map.Manager.Instance.AmbientLight * AmbientMultiplier;
					b.Alpha = Alpha;
					b.FogEnabled = Fog;
					b.World = worldMatrix;

					// The global value replaces blend only when both the instance flag and the
					// shared static flag are set; setting lastblend to -1 forces the upload below.
					if (TexAltOverrideInt == true && TexAltOverride == true) {
						blend = TexAltOverrideVal;
						lastblend = - 1;
						b.Parameters["bBlendTex"].SetValue(true);
					}

					if (lastblend != blend) {
						b.Parameters["texBlend"].SetValue(blend);
					}

					lastblend = blend;

					if (lastLight[partIndex] != Lit || first == true) {
						lastLight[partIndex] = Lit;
					}

					if (Lit == true) {
						// EnabledLights is reassigned only when this part's light count has
						// changed, and counts above eleven map to TwelveLight. With 3 static and 2
						// dynamic lights the count is 5, giving FiveLight.
						if (lastLightCount[partIndex] != ForFrame.Count) {
							if (ForFrame.Count == 0)
								b.EnabledLights = EnabledLights.None;
							else if (ForFrame.Count == 1)
								b.EnabledLights = EnabledLights.OneLight;
							else if (ForFrame.Count == 2)
								b.EnabledLights = EnabledLights.TwoLight;
							else if (ForFrame.Count == 3)
								b.EnabledLights = EnabledLights.ThreeLight;
							else if (ForFrame.Count == 4)
								b.EnabledLights = EnabledLights.FourLight;
							else if (ForFrame.Count == 5)
								b.EnabledLights = EnabledLights.FiveLight;
							else if (ForFrame.Count == 6)
								b.EnabledLights = EnabledLights.SixLight;
							else if (ForFrame.Count == 7)
								b.EnabledLights = EnabledLights.SevenLight;
							else if (ForFrame.Count == 8)
								b.EnabledLights = EnabledLights.EightLight;
							else if (ForFrame.Count == 9)
								b.EnabledLights = EnabledLights.NineLight;
							else if (ForFrame.Count == 10)
								b.EnabledLights = EnabledLights.TenLight;
							else if (ForFrame.Count == 11)
								b.EnabledLights = EnabledLights.ElevenLight;
							else
								b.EnabledLights = EnabledLights.TwelveLight;
						}

						// Slots below NumStaticLights already hold the lights FindLights uploaded,
						// and ForFrame starts with the same lights in the same order, so only
						// later slots are written. With NumStaticLights 2 and five lights, slots 2
						// to 4 take ForFrame[2] to ForFrame[4].
						var start = NumStaticLights;

						lastLightCount[partIndex] = ForFrame.Count;
						for (var i = start; i < Math.Min(ForFrame.Count, SkinnedModelBasicEffect.MaxLights); i++) {
							b.PointLights[i].Position = ForFrame[i].Position;
							b.PointLights[i].Normal = ForFrame[i].Normal;
							b.PointLights[i].Color = ForFrame[i].Color;
							b.PointLights[i].Type = ForFrame[i].Type;
							b.PointLights[i].Intensity = ForFrame[i].Intensity;
						}
					}

					partIndex++;
					// Any exception while binding buffers or drawing is caught and ignored, so the
					// loop moves on to the next part.
					try {
						Assets.Manager.Instance.GraphicsDevice.Indices = mesh.IndexBuffer;
						Assets.Manager.Instance.GraphicsDevice.VertexDeclaration = part.VertexDeclaration;
						Assets.Manager.Instance.GraphicsDevice.Vertices[0].SetSource(mesh.VertexBuffer, part.StreamOffset,
							part.VertexStride);

						b.Begin();
						var pp = 0;

						// Lit instances draw with pass 1 of the current technique, others with
						// pass 0.
						if (Lit == true)
							pp = 1;

						var pass = b.CurrentTechnique.Passes[pp];

						pass.Begin();
						Assets.Manager.Instance.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList,
							part.BaseVertex, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);
						pass.End();
						b.End();
					} catch (Exception) {
					}
				}
			}

			LastFrame = ForFrame;
			Drawn = true;
			DrawnThisFrame++;
			first = false;
		}

		/// <summary>
		/// Copies the camera projection and the material fields into every effect. Specular power
		/// is doubled and intensity scaled by 0.8, so the defaults 64 and 0.8 become 128 and 0.64.
		/// Later changes to those fields take effect only when this runs again, for example through
		/// SetGlobals.
		/// </summary>
		public void SetupEffect()
		{
			foreach (var e in effects) {
				var b = (SkinnedModelBasicEffect)e;
				b.Projection = Camera.Instance.Projection;
				b.LightEnabled = Manager.Instance.UseLighting;
				b.Material.DiffuseColor = DiffuseColor;
				b.Material.SpecularColor = new Vector3(0.2f, 0.1f, 0f);
				b.Material.EmissiveColor = new Vector3(0f, 0f, 0f);
				b.Material.SpecularPower = SpecularPower * 2f;
				b.Parameters["specularEnabled"].SetValue(HasSpecular);
				b.Parameters["specularMulti"].SetValue(SpecularIntensity * 0.8f);
				b.DiffuseMapEnabled = true;
				b.Parameters["Boned"].SetValue(false);
				b.Parameters["bBlendTex"].SetValue(false);
			}
		}

		private void Sorty(FrameLight A, FrameLight B)
		{
		}

		/// <summary>
		/// Shifts entries Position to 4 one slot later, dropping slot 5. Recursing to 6 first makes
		/// the copies run from the back, 4 to 5, then 3 to 4, so nothing is overwritten before it
		/// is read. At Position itself slot Position-1 is copied in, which the caller then
		/// overwrites; for Position 0 nothing is copied into slot 0.
		/// </summary>
		private void MoveDown(FrameLight[] list, int Position, ref int[] indices)
		{
			if (Position == 6)
				return;

			MoveDown(list, Position + 1, ref indices);

			if (Position == 5) {
				list[5] = list[4];
				indices[5] = indices[4];
			}

			if (Position == 4) {
				list[4] = list[3];
				indices[4] = indices[3];
			}

			if (Position == 3) {
				list[3] = list[2];
				indices[3] = indices[2];
			}

			if (Position == 2) {
				list[2] = list[1];
				indices[2] = indices[1];
			}

			if (Position == 1) {
				list[1] = list[0];
				indices[1] = indices[0];
			}
		}

		/// <summary>
		/// Mean of the three channels: (0.3, 0.6, 0.9) scores 0.6.
		/// </summary>
		public float GetColourScore(Vector3 Col)
		{
			return (Col.X + Col.Y + Col.Z) / 3;
		}

		public void FindLights()
		{
			// Ranks the scene lights by insertion into six slots: each light takes the first slot
			// that is empty or holds a lower-scoring light, pushing the rest down.
			var indices = new int[6];
			indices[0] = indices[1] = indices[2] = indices[3] = indices[4] = indices[5] = - 1;

			SceneLights[0] = - 1;
			SceneLights[1] = - 1;
			SceneLights[2] = - 1;
			SceneLights[3] = - 1;
			SceneLights[4] = - 1;
			SceneLights[5] = - 1;

			// Clearing Initialised marks all six slots empty before ranking.
			bestLights[0].Initialised = false;
			bestLights[1].Initialised = false;
			bestLights[2].Initialised = false;
			bestLights[3].Initialised = false;
			bestLights[4].Initialised = false;
			bestLights[5].Initialised = false;

			var initlights = 0;

			var lightIndex = 0;

			foreach (var l in Map.Manager.Instance.SceneLights) {
				var done = false;

				for (var k = 0; k < 6; k++) {
					if (done == false) {
						var empty = ! bestLights[k].Initialised;
						float dist1;

						if (empty == false) {
							// The falloff is 1 minus distance over intensity: 0 at the edge and
							// below -1 beyond twice the intensity. With intensity 10, a light 25
							// away gives -1.5 and is dropped. The test runs only against occupied
							// slots, so an empty slot accepts any light.
							dist1 = (l.Position - CentrePosition).Length();
							dist1 /= l.Intensity;
							dist1 = 1f - dist1;
							// Dist1 = 0 @ edge of light

							if (dist1 < - 1.0f) {
								done = true;
								continue;
							}
						}

						if (empty == false) {
							float dist;
							dist = (l.Position - CentrePosition).Length();
							dist /= l.Intensity;
							float dist2;
							dist2 = (bestLights[k].Position - CentrePosition).Length();
							dist2 /= bestLights[k].Intensity;
							dist = 1f - dist;
							dist2 = 1f - dist2;
							// Dists = 0 @ edge of light

							if (dist < - 1.0f) {
								done = true;
								continue;
							}

							// The score is the colour mean scaled by falloff. A white light of
							// intensity 10 at distance 5 scores 0.5 and beats a held red light at
							// falloff 0.8, which scores about 0.27, so the new light takes this
							// slot.
							var colour = l.Color * dist;
							var colour2 = bestLights[k].Color * dist2;

							var c1 = GetColourScore(colour);
							var c2 = GetColourScore(colour2);
							// Higher numer = better light to keep

							empty = (c1 > c2);
						}

						if (empty == true) {
							initlights++;

							// MoveDown frees slot k by shifting later entries and their scene-list
							// indices one place.
							MoveDown(bestLights, k, ref indices); // Make space
							bestLights[k] = l;
							bestLights[k].Initialised = true;
							indices[k] = lightIndex;
							done = true; // Done
						}
					}
				}

				lightIndex++;
			}

			{
				if (indices[0] != - 1) {
					SceneLights[0] = indices[0];
					SceneLights[1] = indices[1];
					SceneLights[2] = indices[2];
					SceneLights[3] = indices[3];
					SceneLights[4] = indices[4];
					SceneLights[5] = indices[5];
				}

				// level counts the leading filled slots but stops at 5, so at most five static
				// lights are uploaded even when all six slots are filled; slots [3, 7, -1, ...]
				// give level 2.
				var level = 0;
				for (; level < 5; level++) {
					if (SceneLights[level] == - 1)
						break;
				}

				// With none set the count is 0, and the upload loop below does nothing.
				if (SceneLights[0] == - 1)
					level = 0;

				NumStaticLights = level;

				// Every effect gets the same static lights in slots 0 to level-1, the range Draw
				// leaves alone.
				foreach (var e in effects) {
					for (var i = 0; i < level; i++) {
						(e as SkinnedModelBasicEffect).PointLights[i].Position =
							Map.Manager.Instance.SceneLights[SceneLights[i]].Position;
						(e as SkinnedModelBasicEffect).PointLights[i].Normal =
							Map.Manager.Instance.SceneLights[SceneLights[i]].Normal;
						(e as SkinnedModelBasicEffect).PointLights[i].Color =
							Map.Manager.Instance.SceneLights[SceneLights[i]].Color;
						(e as SkinnedModelBasicEffect).PointLights[i].Type =
							Map.Manager.Instance.SceneLights[SceneLights[i]].Type;
						(e as SkinnedModelBasicEffect).PointLights[i].Intensity =
							Map.Manager.Instance.SceneLights[SceneLights[i]].Intensity;
					}
				}
			}
		}

		public void SetGlobals()
		{
			SetupEffect();
		}

		public void Update(GameTime Time)
		{
			// The world matrix is built on the first Update only; bone-following instances rebuild
			// it below each tick.
			if (initialSetup == false) {
				Setup();
			}

			initialSetup = true;
			// Clearing Drawn allows one Draw until the next Update.
			Drawn = false;

			if (ConnectedEntity != null) {
				var boneTransform = ConnectedEntity.CalculateTransform(BoneIndex);
				Vector3 pos;
				Quaternion rot;
				Vector3 scale;
				boneTransform.Decompose(out pos, out rot, out scale);

				// Position is the bone's translation moved OffsetAlongBone along the bone's Up
				// vector.
				Position = boneTransform.Translation;
				Position += boneTransform.Up * OffsetAlongBone;

				// Scale is fixed rather than taken from the bone: 8 on each axis, X times 2.4
				// gives 19.2, Z multiplied twice gives 46.08, and Y stays 8.
				Scale = Vector3.One * 8f;
				Scale.Z *= 2.4f;
				Scale.X *= 2.4f;
				Scale.Z *= 2.4f;

				Setup();
			}
		}

		public BoundingBox ComputeBoundingBoxFrom(Model model)
		{
			// Seeded with the extremes so the first vertex sets both corners; a model with no
			// vertices returns min at MaxValue and max at MinValue.
			var min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
			var max = new Vector3(float.MinValue, float.MinValue, float.MinValue);

			var Transforms = new Matrix[model.Bones.Count];
			model.CopyAbsoluteBoneTransformsTo(Transforms);

			foreach (var mesh in model.Meshes) {
				var meshTransform = Transforms[mesh.ParentBone.Index];

				// World uses Scale enlarged by 1.1 with the current Rotation and Position, so the
				// box is slightly larger than the drawn model.
				var World = Matrix.CreateScale(Scale * 1.1f) *
					Matrix.CreateFromQuaternion(Rotation) * Matrix.CreateRotationZ(MathHelper.ToRadians(0)) *
					Matrix.CreateTranslation(Position);

				foreach (var part in mesh.MeshParts) {
					var stride = part.VertexStride;
					var vertexCount = part.NumVertices;
					var vertexData = new byte[stride * vertexCount];
					// Reads this part's vertices as raw bytes, starting BaseVertex vertices past
					// StreamOffset, NumVertices times stride bytes in all.
					mesh.VertexBuffer.GetData(part.StreamOffset + part.BaseVertex * stride, vertexData, 0, vertexData.Length, 1);

					// The first twelve bytes of each vertex are read as X, Y and Z floats, then
					// moved by the bone's absolute transform and by World.
					for (var i = 0; i < vertexData.Length; i += stride) {
						var x = BitConverter.ToSingle(vertexData, i);
						var y = BitConverter.ToSingle(vertexData, i + 4);
						var z = BitConverter.ToSingle(vertexData, i + 8);

						var vertex = new Vector3(x, y, z);

						vertex = Vector3.Transform(vertex, meshTransform);
						vertex = Vector3.Transform(vertex, World);

						if (vertex.X < min.X) {
							min.X = vertex.X;
						}

						if (vertex.Y < min.Y) {
							min.Y = vertex.Y;
						}

						if (vertex.Z < min.Z) {
							min.Z = vertex.Z;
						}

						if (vertex.X > max.X) {
							max.X = vertex.X;
						}

						if (vertex.Y > max.Y) {
							max.Y = vertex.Y;
						}

						if (vertex.Z > max.Z) {
							max.Z = vertex.Z;
						}
					}
				}
			}

			return new BoundingBox(min, max);
		}
	}
}
