/*
 * Describes the vertex layout of point particles to the XNA graphics device by packing four fields
 * into 32 bytes and mapping each byte offset to a shader semantic. The declaration built from that
 * table is returned through IVertexType so draw calls can bind it.
 */
namespace GemChase
{
    #region Particle declarations
    /// <summary>
    /// Point particle vertex layout.
    /// </summary>
    struct ParticleVertex : Microsoft.Xna.Framework.Graphics.IVertexType
    {
        /// <summary>
        /// Size of a single vertex instance in bytes.
        /// </summary>
        public const int SizeInBytes = 32;

        public Microsoft.Xna.Framework.Vector3 Position;
        /// <summary>
        /// Velocity goes to the shader under the Normal semantic, at offset 12 after Position's
        /// three floats.
        /// </summary>
        public Microsoft.Xna.Framework.Vector3 Velocity;
        public Microsoft.Xna.Framework.Color Random;
        /// <summary>
        /// Time is read as TextureCoordinate 0 at offset 28, and 28 + 4 bytes gives the 32 of
        /// SizeInBytes.
        /// </summary>
        public float Time;

        /// <summary>
        /// These offsets must follow the field order above, or the shader reads the wrong bytes.
        /// </summary>
        public static readonly Microsoft.Xna.Framework.Graphics.VertexElement[] VertexElements = new Microsoft.Xna.Framework.Graphics.VertexElement[]
        {
            new Microsoft.Xna.Framework.Graphics.VertexElement(0, Microsoft.Xna.Framework.Graphics.VertexElementFormat.Vector3,
            Microsoft.Xna.Framework.Graphics.VertexElementUsage.Position, 0),
            new Microsoft.Xna.Framework.Graphics.VertexElement(12, Microsoft.Xna.Framework.Graphics.VertexElementFormat.Vector3,
            Microsoft.Xna.Framework.Graphics.VertexElementUsage.Normal, 0),
            new Microsoft.Xna.Framework.Graphics.VertexElement(24, Microsoft.Xna.Framework.Graphics.VertexElementFormat.Color,
            Microsoft.Xna.Framework.Graphics.VertexElementUsage.Color, 0),
            new Microsoft.Xna.Framework.Graphics.VertexElement(28, Microsoft.Xna.Framework.Graphics.VertexElementFormat.Single,
            Microsoft.Xna.Framework.Graphics.VertexElementUsage.TextureCoordinate, 0)
        };

        /// <summary>
        /// Static initializers run in textual order, so VertexElements must stay above this line or
        /// a null array is passed.
        /// </summary>
        public static readonly Microsoft.Xna.Framework.Graphics.VertexDeclaration VertexDeclaration = new Microsoft.Xna.Framework.Graphics.VertexDeclaration(VertexElements);

        Microsoft.Xna.Framework.Graphics.VertexDeclaration Microsoft.Xna.Framework.Graphics.IVertexType.VertexDeclaration
        {
            get { return VertexDeclaration; }
        }
    }
    #endregion
}
