using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace GemChase
{
    /// <summary>
    /// Settings of a GPU particle system; the subclasses fill them in InitializeSettings.
    /// </summary>
    public class ParticleSettings
    {
        public string TextureName = null;
        public int MaxParticles = 100;
        public TimeSpan Duration = TimeSpan.FromSeconds(1);
        public float DurationRandomness = 0;
        public float EmitterVelocitySensitivity = 1;
        public float MinHorizontalVelocity = 0, MaxHorizontalVelocity = 0;
        public float MinVerticalVelocity = 0, MaxVerticalVelocity = 0;
        public Vector3 Gravity = Vector3.Zero;
        public float EndVelocity = 1;
        public Color MinColor = Color.White, MaxColor = Color.White;
        public float MinRotateSpeed = 0, MaxRotateSpeed = 0;
        public float MinStartSize = 100, MaxStartSize = 100;
        public float MinEndSize = 100, MaxEndSize = 100;
        public Blend SourceBlend = Blend.SourceAlpha;
        public Blend DestinationBlend = Blend.InverseSourceAlpha;
    }

    /// <summary>
    /// Particles animated on the GPU. Each particle is stored with its start position, velocity,
    /// random values and birth time, and Effects/ParticleEffect moves, colours, sizes, spins and
    /// fades it by its age, as a camera-facing quad made from four copies of its vertex.
    /// The particles live in a ring buffer, oldest first: [firstActive, firstNew) are on the GPU,
    /// [firstNew, firstFree) are still to be uploaded.
    /// </summary>
    public abstract class GPUParticleSystem
    {
        static Random random = new Random();

        GemChaseGame game;
        ContentManager content;
        ParticleSettings settings = new ParticleSettings();
        Effect effect;
        ParticleVertex[] particles;
        DynamicVertexBuffer vertexBuffer;
        IndexBuffer indexBuffer;
        int firstActive, firstNew, firstFree;
        float currentTime;

        protected GPUParticleSystem(GemChaseGame game, ContentManager content)
        {
            this.game = game;
            this.content = content;
        }

        protected abstract void InitializeSettings(ParticleSettings settings);

        public void Initialize()
        {
            InitializeSettings(settings);
            particles = new ParticleVertex[settings.MaxParticles * 4];
        }

        public void LoadContent()
        {
            GraphicsDevice device = game.GraphicsDevice;

            // The content manager hands out one cached Effect; each system needs its own parameters.
            effect = content.Load<Effect>("Effects/ParticleEffect").Clone();
            effect.Parameters["Texture"].SetValue(content.Load<Texture2D>(settings.TextureName));
            effect.Parameters["Duration"].SetValue((float)settings.Duration.TotalSeconds);
            effect.Parameters["DurationRandomness"].SetValue(settings.DurationRandomness);
            effect.Parameters["Gravity"].SetValue(settings.Gravity);
            effect.Parameters["EndVelocity"].SetValue(settings.EndVelocity);
            effect.Parameters["MinColor"].SetValue(settings.MinColor.ToVector4());
            effect.Parameters["MaxColor"].SetValue(settings.MaxColor.ToVector4());
            effect.Parameters["RotateSpeed"].SetValue(new Vector2(settings.MinRotateSpeed, settings.MaxRotateSpeed));
            effect.Parameters["StartSize"].SetValue(new Vector2(settings.MinStartSize, settings.MaxStartSize));
            effect.Parameters["EndSize"].SetValue(new Vector2(settings.MinEndSize, settings.MaxEndSize));

            vertexBuffer = new DynamicVertexBuffer(device, ParticleVertex.VertexDeclaration, particles.Length, BufferUsage.WriteOnly);

            // Two triangles per particle over its four vertices.
            int[] corners = { 0, 1, 2, 0, 2, 3 };
            short[] indices = new short[settings.MaxParticles * 6];
            for (int i = 0; i < indices.Length; i++)
                indices[i] = (short)(i / 6 * 4 + corners[i % 6]);
            indexBuffer = new IndexBuffer(device, IndexElementSize.SixteenBits, indices.Length, BufferUsage.WriteOnly);
            indexBuffer.SetData(indices);
        }

        /// <summary>
        /// Advances the system's clock and retires the particles older than Duration.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            currentTime += (float)gameTime.ElapsedGameTime.TotalSeconds;

            float duration = (float)settings.Duration.TotalSeconds;
            while (firstActive != firstFree && currentTime - particles[firstActive * 4].Time >= duration)
            {
                if (firstNew == firstActive)
                    firstNew = (firstNew + 1) % settings.MaxParticles;
                firstActive = (firstActive + 1) % settings.MaxParticles;
            }

            // With no particle alive the clock can start again, which keeps it precise.
            if (firstActive == firstFree)
                currentTime = 0;
        }

        public void SetCamera(Matrix view, Matrix projection)
        {
            effect.Parameters["View"].SetValue(view);
            effect.Parameters["Projection"].SetValue(projection);
        }

        /// <summary>
        /// Draws the live particles. The time given is not used (callers pass new GameTime()): the
        /// clock kept by Update is.
        /// </summary>
        public void Draw(GameTime gameTime)
        {
            GraphicsDevice device = game.GraphicsDevice;

            if (vertexBuffer.IsContentLost)
                firstNew = firstActive;
            if (firstNew != firstFree)
            {
                // Upload the new particles, in two parts when they wrap around the ring.
                if (firstNew < firstFree)
                    Upload(firstNew, firstFree);
                else
                {
                    Upload(firstNew, settings.MaxParticles);
                    // The buffer takes no empty upload.
                    if (firstFree > 0)
                        Upload(0, firstFree);
                }
                firstNew = firstFree;
            }
            if (firstActive == firstFree)
                return;

            BlendState oldBlend = device.BlendState;
            DepthStencilState oldDepth = device.DepthStencilState;
            RasterizerState oldRasterizer = device.RasterizerState;
            device.BlendState = settings.DestinationBlend == Blend.One ? BlendState.Additive : BlendState.NonPremultiplied;
            device.DepthStencilState = DepthStencilState.DepthRead;
            device.RasterizerState = RasterizerState.CullNone;
            device.SetVertexBuffer(vertexBuffer);
            device.Indices = indexBuffer;

            effect.Parameters["CurrentTime"].SetValue(currentTime);
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                if (firstActive < firstFree)
                    device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, firstActive * 6, (firstFree - firstActive) * 2);
                else
                {
                    device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, firstActive * 6, (settings.MaxParticles - firstActive) * 2);
                    if (firstFree > 0)
                        device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, firstFree * 2);
                }
            }

            device.BlendState = oldBlend;
            device.DepthStencilState = oldDepth;
            device.RasterizerState = oldRasterizer;
        }

        void Upload(int start, int end)
        {
            int stride = ParticleVertex.VertexDeclaration.VertexStride;
            vertexBuffer.SetData(start * 4 * stride, particles, start * 4, (end - start) * 4, stride, SetDataOptions.NoOverwrite);
        }

        /// <summary>
        /// Adds a particle; it is dropped when the ring is full.
        /// </summary>
        public void AddParticle(Vector3 position, Vector3 velocity)
        {
            int next = (firstFree + 1) % settings.MaxParticles;
            if (next == firstActive)
                return;

            // The emitter's velocity, plus a random horizontal (X/Z) and vertical (Y) part.
            velocity *= settings.EmitterVelocitySensitivity;
            float horizontal = MathHelper.Lerp(settings.MinHorizontalVelocity, settings.MaxHorizontalVelocity, (float)random.NextDouble());
            double angle = random.NextDouble() * MathHelper.TwoPi;
            velocity.X += horizontal * (float)Math.Cos(angle);
            velocity.Z += horizontal * (float)Math.Sin(angle);
            velocity.Y += MathHelper.Lerp(settings.MinVerticalVelocity, settings.MaxVerticalVelocity, (float)random.NextDouble());

            Color randomValues = new Color((byte)random.Next(256), (byte)random.Next(256), (byte)random.Next(256), (byte)random.Next(256));
            for (int i = firstFree * 4; i < firstFree * 4 + 4; i++)
            {
                particles[i].Position = position;
                particles[i].Velocity = velocity;
                particles[i].Random = randomValues;
                particles[i].Time = currentTime;
            }
            firstFree = next;
        }
    }
}
