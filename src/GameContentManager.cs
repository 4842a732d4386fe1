/*
 * Each requested type is matched to a file extension, the file is found under the application's
 * base folder and RootDirectory, and a per-type loader builds the object, which is then cached
 * under its slash-normalised name. Loaders register every disposable resource they create through
 * Keep, including sub-resources such as a font's atlas or a model's buffers, effects and white
 * texture, so that Unload can dispose them before clearing the cache. Fonts are rasterised with
 * StbTrueTypeSharp into one alpha atlas. OBJ models become one mesh per group, with shared
 * vertices. Requests for other types go through the base ContentManager, and their results are
 * still cached and tracked for disposal here.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using StbTrueTypeSharp;

namespace GemChase
{
    /// <summary>
    /// ContentManager that loads the raw files shipped under Content/ in place of XNA's .xnb files:
    /// SoundEffect from .wav, Song from .ogg, SpriteFont from an XNA .spritefont description
    /// (rasterised from the TrueType file it names), Model from a Wavefront .obj and Effect from a
    /// .glfx text, and Texture2D from .png, not premultiplied. Any other type goes to the base class. As with the base class,
    /// an asset is loaded once and shared until Unload(), which disposes everything loaded.
    /// </summary>
    public class GameContentManager : ContentManager
    {
        /// <summary>
        /// One entry per name across all types. Asking for a cached name as a different type loads
        /// it again and replaces the entry, while the earlier object stays in disposables until
        /// Unload.
        /// </summary>
        Dictionary<string, object> assets = new Dictionary<string, object>();
        /// <summary>
        /// Everything Unload disposes, in load order. It also holds resources that are never cached
        /// under a name, such as font atlases, model buffers and BasicEffects.
        /// </summary>
        List<IDisposable> disposables = new List<IDisposable>();

        public GameContentManager(IServiceProvider services, string rootDirectory) : base(services, rootDirectory) { }

        /// <summary>
        /// Looked up from the services on every use, so the provider must hold an
        /// IGraphicsDeviceService; the game's GraphicsDeviceManager supplies it.
        /// </summary>
        GraphicsDevice Device
        {
            get { return ((IGraphicsDeviceService)ServiceProvider.GetService(typeof(IGraphicsDeviceService))).GraphicsDevice; }
        }

        public override T Load<T>(string assetName)
        {
            // The match is on the exact type, so only the six listed types take the raw-file path.
            // For example, Load<Model>("Models/Ship") reads Models/Ship.obj.
            string ext = typeof(T) == typeof(SoundEffect) ? ".wav" : typeof(T) == typeof(Song) ? ".ogg"
                : typeof(T) == typeof(SpriteFont) ? ".spritefont" : typeof(T) == typeof(Model) ? ".obj"
                : typeof(T) == typeof(Effect) ? ".glfx" : typeof(T) == typeof(Texture2D) ? ".png" : null;
            // Backslashes are turned into slashes, so "Models\Ship" and "Models/Ship" share one
            // cache entry and build the same path.
            string name = assetName.Replace('\\', '/');
            object asset;
            // A cached object is returned only when it already has the requested type.
            if (assets.TryGetValue(name, out asset) && asset is T)
                return (T)asset;
            // The base class receives the name exactly as the caller wrote it.
            if (ext == null)
            {
                // The base class does not dispose textures it read from image files on Unload.
                T loaded = base.Load<T>(assetName);
                if (loaded is IDisposable)
                    disposables.Add((IDisposable)loaded);
                assets[name] = loaded;
                return loaded;
            }
            // A missing file is reported with its full path, so the message shows which folder was
            // searched.
            string file = FullPath(name + ext);
            if (!File.Exists(file))
                throw new ContentLoadException("The content file was not found: " + file);
            // Errors from a loader are wrapped with the file name. A ContentLoadException, such as
            // LoadFont's missing font file, passes through unchanged.
            try
            {
                // The wave stream is only needed while FromStream reads it, and the using block
                // closes it afterwards.
                if (ext == ".wav")
                    using (Stream stream = File.OpenRead(file))
                        asset = Keep(SoundEffect.FromStream(stream));
                else if (ext == ".ogg")
                    asset = Keep(Song.FromUri(name, new Uri(file)));
                else if (ext == ".spritefont")
                    asset = LoadFont(file);
                else if (ext == ".obj")
                    asset = LoadModel(file);
                else if (ext == ".png")
                    // Kept as drawn, not premultiplied: the game blends as XNA 3.1 did, by source alpha.
                    using (Stream stream = File.OpenRead(file))
                        asset = Keep(Texture2D.FromStream(Device, stream));
                else
                    asset = Keep(EffectBuilder.Build(Device, File.ReadAllText(file)));
            }
            catch (Exception e) when (!(e is ContentLoadException))
            {
                throw new ContentLoadException("Could not load " + file + ": " + e.Message, e);
            }
            // The object is stored only after it loaded without error, so a failed name is tried
            // again on the next call.
            assets[name] = asset;
            return (T)asset;
        }

        /// <summary>
        /// The tracked resources are disposed first, then both caches are cleared, so nothing here
        /// still refers to a disposed object.
        /// </summary>
        public override void Unload()
        {
            foreach (IDisposable d in disposables)
                d.Dispose();
            disposables.Clear();
            assets.Clear();
            base.Unload();
        }

        /// <summary>
        /// Relative to the executable's folder rather than the working folder, so the content is
        /// found wherever the game is started from.
        /// </summary>
        string FullPath(string relative)
        {
            return Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, RootDirectory, relative));
        }

        /// <summary>
        /// Returns its argument, so creating a resource and registering it for disposal fit in one
        /// expression.
        /// </summary>
        T Keep<T>(T resource) where T : IDisposable
        {
            disposables.Add(resource);
            return resource;
        }

        /// <summary>
        /// Size is in points at 96 dpi, as XNA's font processor reads it. FontName is a TrueType file
        /// next to the .spritefont or in Fonts/ under the root (".ttf" may be left off).
        /// </summary>
        SpriteFont LoadFont(string file)
        {
            // Whitespace is kept so that an element holding a single space, such as a
            // DefaultCharacter of " ", is not trimmed to nothing before character reads it.
            XDocument doc = XDocument.Load(file, LoadOptions.PreserveWhitespace);
            // Text of the first element with that name anywhere in the document, or null when
            // there is none.
            Func<string, string> value = n => doc.Descendants(n).Select(e => e.Value).FirstOrDefault();
            // A value of exactly one character is taken as it stands, which lets a space through.
            // Otherwise the trimmed text is used if it is one character, or it is parsed as a
            // decimal code, so "~" and "126" both give '~'.
            Func<string, char> character = s => s.Length == 1 ? s[0] : s.Trim().Length == 1 ? s.Trim()[0] : (char)int.Parse(s.Trim());
            string fontName = value("FontName").Trim();
            // Search order for FontName "Menu": the .spritefont's folder as Menu, then Menu.ttf,
            // then Fonts/Menu and Fonts/Menu.ttf under the root. The first file that exists is
            // used.
            string fontFile = new[] { Path.GetDirectoryName(file), FullPath("Fonts") }
                .SelectMany(d => new[] { Path.Combine(d, fontName), Path.Combine(d, fontName + ".ttf") }).FirstOrDefault(File.Exists);
            if (fontFile == null)
                throw new ContentLoadException("Font file not found: " + fontName);
            // Converts points to pixels at 96 dpi: a Size of 12 gives 16 pixels.
            float pixels = float.Parse(value("Size"), CultureInfo.InvariantCulture) * 96f / 72f;
            // Spacing is optional and is 0 when the element is absent.
            float spacing = value("Spacing") == null ? 0 : float.Parse(value("Spacing"), CultureInfo.InvariantCulture);
            char? defaultChar = string.IsNullOrEmpty(value("DefaultCharacter")) ? (char?)null : character(value("DefaultCharacter"));
            // The sorted set drops characters repeated by overlapping regions and keeps them
            // ascending, the order that the glyph lists built below follow.
            SortedSet<char> chars = new SortedSet<char>();
            // End is inclusive, and the counter is an int, so a region ending at the last char
            // value still terminates.
            foreach (XElement region in doc.Descendants("CharacterRegion"))
                for (int c = character(region.Element("Start").Value); c <= character(region.Element("End").Value); c++)
                    chars.Add((char)c);
            // The default character always gets a glyph, even when no region covers it.
            if (defaultChar.HasValue)
                chars.Add(defaultChar.Value);

            // Vertical metrics from the hhea and head tables (big-endian) scale the em to the size.
            byte[] ttf = File.ReadAllBytes(fontFile);
            // Only the byte offsets of the two tables are kept; the stb font info is disposed
            // straight away.
            int hhea, head;
            using (StbTrueType.stbtt_fontinfo info = StbTrueType.CreateFont(ttf, 0))
            {
                hhea = info.hhea;
                head = info.head;
            }
            // Reads a signed big-endian 16-bit value at a byte offset. Ascender, descender and
            // line gap sit 4, 6 and 8 bytes into hhea, and units per em sits 18 bytes into head,
            // read unsigned through the ushort cast. With 2048 units per em and 16 pixels, scale
            // is 0.0078125.
            Func<int, int> int16 = o => (short)(ttf[o] << 8 | ttf[o + 1]);
            int ascent = int16(hhea + 4), descent = int16(hhea + 6), lineGap = int16(hhea + 8);
            float scale = pixels / (ushort)int16(head + 18);

            // Bake the glyphs into an alpha bitmap, doubling it until they all fit (when they don't,
            // the baker stops early and leaves the last glyph's advance unset).
            int first = chars.Min, count = chars.Max - first + 1, width = 128, height = 128;
            // Sizes tried are 256×128, 256×256, 512×256, and so on up to 4096×2048; the next step
            // throws. Every character code from the lowest to the highest is baked, including
            // codes in gaps between regions.
            StbTrueType.stbtt_bakedchar[] baked;
            byte[] alpha;
            do
            {
                if (width == 4096)
                    throw new ContentLoadException("Font too large: " + file);
                if (height < width) height *= 2; else width *= 2;
                baked = new StbTrueType.stbtt_bakedchar[count];
                // A fresh array is made for every try and the last advance is set to -1, a value a
                // real advance never takes, so a leftover -1 shows that this size was too small.
                baked[count - 1].xadvance = -1;
                // stb scales glyphs by pixel height divided by (ascent − descent), so passing
                // (ascent − descent) × scale makes its scale equal scale, and one em comes out at
                // the requested pixel size.
                StbTrueType.stbtt_BakeFontBitmap(ttf, 0, (ascent - descent) * scale, alpha = new byte[width * height], width, height, first, count, baked);
            } while (baked[count - 1].xadvance < 0);
            // White texels with the coverage as alpha, not premultiplied, to match how the .png
            // path keeps textures.
            Texture2D texture = Keep(new Texture2D(Device, width, height));
            texture.SetData(alpha.Select(a => new Color((byte)255, (byte)255, (byte)255, a)).ToArray());

            // Pixels from the top of a line down to the baseline. stb's yoff is measured from the
            // baseline and is negative above it, so with baseline 13 and yoff -11 the glyph's top
            // sits 2 pixels below the top of the line.
            int baseline = (int)Math.Round(ascent * scale);
            List<Rectangle> bounds = new List<Rectangle>(), cropping = new List<Rectangle>();
            List<Vector3> kerning = new List<Vector3>();
            foreach (char c in chars)
            {
                // The baked array covers the whole range starting at first, so it is indexed by
                // the character's offset from first.
                StbTrueType.stbtt_bakedchar g = baked[c - first];
                int w = g.x1 - g.x0, h = g.y1 - g.y0;
                bounds.Add(new Rectangle(g.x0, g.y0, w, h));
                cropping.Add(new Rectangle(0, baseline + (int)g.yoff, w, h));
                // Left bearing, glyph width, and the rest of the advance, so the three add up to
                // xadvance: xoff 1, width 8 and xadvance 10 give (1, 8, 1).
                kerning.Add(new Vector3(g.xoff, w, g.xadvance - g.xoff - w));
            }
            // Line spacing is the font's ascent minus its descent plus its line gap, scaled and
            // rounded to whole pixels.
            return new SpriteFont(texture, bounds, cropping, chars.ToList(), (int)Math.Round((ascent - descent + lineGap) * scale), spacing, kerning, defaultChar);
        }

        /// <summary>
        /// Reads v, vn, vt and f (polygons are fanned); o and g start a new mesh. Every mesh hangs off
        /// one identity root bone and has one part with a BasicEffect using a white texture. Faces
        /// without normals get the face normal; missing UVs are 0. OBJ faces are counter-clockwise,
        /// XNA's front faces clockwise, so the winding is turned.
        /// </summary>
        Model LoadModel(string file)
        {
            // Positions, normals and UVs are file-wide lists that every group indexes.
            List<Vector3> positions = new List<Vector3>(), normals = new List<Vector3>();
            List<Vector2> uvs = new List<Vector2>();
            // Groups in file order. Each face is an array of corners, and each corner is
            // [position, uv, normal] as zero-based indices, with -1 for a slot that is absent.
            List<KeyValuePair<string, List<int[][]>>> groups = new List<KeyValuePair<string, List<int[][]>>>();
            Func<string, float> number = s => float.Parse(s, CultureInfo.InvariantCulture);
            foreach (string line in File.ReadLines(file))
            {
                // A null separator splits on any whitespace, so tabs and repeated spaces both
                // work.
                string[] p = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (p.Length == 0)
                    continue;
                // The V coordinate is flipped because OBJ measures it from the bottom while
                // textures start at the top; a vt with no V gets 1.
                if (p[0] == "v")
                    positions.Add(new Vector3(number(p[1]), number(p[2]), number(p[3])));
                else if (p[0] == "vn")
                    normals.Add(new Vector3(number(p[1]), number(p[2]), number(p[3])));
                else if (p[0] == "vt")
                    uvs.Add(new Vector2(number(p[1]), 1 - (p.Length > 2 ? number(p[2]) : 0)));
                else if (p[0] == "o" || p[0] == "g")
                {
                    // The group's name is everything after the keyword and may be empty.
                    string groupName = string.Join(" ", p.Skip(1));
                    // A group that received no faces is dropped, so "o Ship" followed at once by
                    // "g hull" leaves only "hull".
                    if (groups.Count > 0 && groups[groups.Count - 1].Value.Count == 0)
                        groups.RemoveAt(groups.Count - 1);
                    groups.Add(new KeyValuePair<string, List<int[][]>>(groupName, new List<int[][]>()));
                }
                else if (p[0] == "f")
                {
                    // Faces that come before any o or g line go into an unnamed group.
                    if (groups.Count == 0)
                        groups.Add(new KeyValuePair<string, List<int[][]>>("", new List<int[][]>()));
                    // Counts are taken at this line, so a negative index refers to what has been
                    // read so far: -1 means the last vertex defined above this face.
                    int[] counts = { positions.Count, uvs.Count, normals.Count };
                    int[][] face = new int[p.Length - 1][];
                    for (int i = 0; i < face.Length; i++)
                    {
                        // Each corner is v, v/t, v//n or v/t/n; negative indices count back from the end.
                        string[] s = p[i + 1].Split('/');
                        face[i] = new int[3];
                        // "3/-1" with 5 UVs read so far gives [2, 4, -1]. In "v//n" the empty
                        // middle slot becomes -1.
                        for (int k = 0; k < 3; k++)
                            face[i][k] = k >= s.Length || s[k].Length == 0 ? -1 : int.Parse(s[k]) < 0 ? counts[k] + int.Parse(s[k]) : int.Parse(s[k]) - 1;
                    }
                    groups[groups.Count - 1].Value.Add(face);
                }
            }

            GraphicsDevice device = Device;
            // The single bone every mesh hangs from, with identity transforms.
            ModelBone root = new ModelBone { Name = "Root", Index = 0, Transform = Matrix.Identity, ModelTransform = Matrix.Identity };
            // One white texture shared by every mesh of this model.
            Texture2D white = Keep(new Texture2D(device, 1, 1));
            white.SetData(new[] { Color.White });
            List<ModelMesh> meshes = new List<ModelMesh>();
            // Groups with no faces are skipped.
            foreach (KeyValuePair<string, List<int[][]>> group in groups.Where(g => g.Value.Count > 0))
            {
                List<VertexPositionNormalTexture> vertices = new List<VertexPositionNormalTexture>();
                // A corner with an explicit normal is shared by every face of the group that uses
                // the same indices. A corner using the computed face normal is keyed by its face
                // number, so each such face gets its own vertex.
                Dictionary<Tuple<int, int, int, int>, int> lookup = new Dictionary<Tuple<int, int, int, int>, int>();
                List<int> indices = new List<int>();
                for (int f = 0; f < group.Value.Count; f++)
                {
                    int[][] face = group.Value[f];
                    // The sum of the cross products of consecutive corners gives a vector normal
                    // to the polygon, pointing to the side from which its counter-clockwise order
                    // is seen. A degenerate face sums to zero and is left at zero, because
                    // normalizing zero would give NaN.
                    Vector3 faceNormal = Vector3.Zero;
                    for (int i = 0; i < face.Length; i++)
                        faceNormal += Vector3.Cross(positions[face[i][0]], positions[face[(i + 1) % face.Length][0]]);
                    if (faceNormal != Vector3.Zero)
                        faceNormal.Normalize();
                    int[] ids = new int[face.Length];
                    for (int i = 0; i < face.Length; i++)
                    {
                        int[] c = face[i];
                        Tuple<int, int, int, int> key = Tuple.Create(c[0], c[1], c[2], c[2] < 0 ? f : -1);
                        if (!lookup.TryGetValue(key, out ids[i]))
                        {
                            lookup[key] = ids[i] = vertices.Count;
                            vertices.Add(new VertexPositionNormalTexture(positions[c[0]], c[2] < 0 ? faceNormal : normals[c[2]], c[1] < 0 ? Vector2.Zero : uvs[c[1]]));
                        }
                    }
                    // Fans each polygon from its first corner in reversed order, so the quad a b c
                    // d becomes (a, c, b) and (a, d, c), which is clockwise for XNA.
                    for (int i = 1; i + 1 < face.Length; i++)
                        indices.AddRange(new[] { ids[0], ids[i + 1], ids[i] });
                }
                VertexBuffer vertexBuffer = Keep(new VertexBuffer(device, typeof(VertexPositionNormalTexture), vertices.Count, BufferUsage.None));
                vertexBuffer.SetData(vertices.ToArray());
                IndexBuffer indexBuffer;
                // Above 65,535 vertices the indices no longer fit in 16 bits, so 32-bit indices
                // are used.
                if (vertices.Count > ushort.MaxValue)
                {
                    indexBuffer = Keep(new IndexBuffer(device, IndexElementSize.ThirtyTwoBits, indices.Count, BufferUsage.None));
                    indexBuffer.SetData(indices.ToArray());
                }
                else
                {
                    indexBuffer = Keep(new IndexBuffer(device, IndexElementSize.SixteenBits, indices.Count, BufferUsage.None));
                    indexBuffer.SetData(indices.Select(i => (ushort)i).ToArray());
                }
#pragma warning disable CS0618 // ModelMeshPart() is the only way to build a part at run time
                // The part draws the whole buffers, starting from the first vertex and the first
                // index.
                ModelMeshPart part = new ModelMeshPart { VertexBuffer = vertexBuffer, IndexBuffer = indexBuffer, NumVertices = vertices.Count, PrimitiveCount = indices.Count / 3 };
#pragma warning restore CS0618
                ModelMesh mesh = new ModelMesh(device, new List<ModelMeshPart> { part });
                mesh.Name = group.Key;
                mesh.ParentBone = root;
                // The sphere is computed from the mesh's own vertices in model space, which is
                // correct here because the root bone is the identity.
                mesh.BoundingSphere = BoundingSphere.CreateFromPoints(vertices.Select(v => v.Position));
                part.Effect = Keep(new BasicEffect(device) { TextureEnabled = true, Texture = white });
                root.AddMesh(mesh);
                meshes.Add(mesh);
            }
            // The model gets one bone, and Root is set to that bone explicitly.
            return new Model(device, new List<ModelBone> { root }, meshes) { Root = root };
        }
    }
}
