// Stand-in for XNA's effect compiler, which can't run here (no HLSL compiler on these machines).
// It turns an effect text file (Content/*.glfx, GLSL inside) into a MonoGame MGFX (OpenGL) blob.
//
// .glfx format. Header lines, up to the first line starting with '@' ('//' lines and blank lines
// are skipped):
//   param <float|float2|float3|float4|float4x4|texture> <Name> [initial values; default 0s, or
//         identity for float4x4]
//   attribute <glsl type> <name> <SEMANTIC><index>       e.g. attribute vec4 inPos POSITION0
//   technique <Name> <vertex section> <pixel section>    (one pass each)
// Then sections '@vertex <name>' / '@pixel <name>', each GLSL text up to the next '@' line.
// A '#version' line, if any, must be the first line of a section.
// The builder puts before each section (after its #version line):
//   uniform vec4 Params[n]; and '#define Name Params[i].x' (float), .xy, .xyz, Params[i] (float4)
//   or mat4(Params[i..i+3]) (float4x4), so 'v * Name' is XNA's mul(v, Name). Params is the one
//   constant buffer; every non-texture parameter has its own vec4 row(s).
//   vertex sections: the attribute declarations, and a main() that calls the section's main and then applies
//   MonoGame's posFixup (y flip for render targets).
//   pixel sections: 'uniform sampler2D Name;' per texture parameter, on texture slots 0, 1, ... in
//   declaration order. A sampler the section declares itself is no parameter and reads slot 0
//   (SpriteBatch puts its texture there).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework.Graphics;

namespace GemChase
{
    public static class EffectBuilder
    {
        class Param { public string Type, Name; public int Row; public float[] Init; }

        static readonly Dictionary<string, VertexElementUsage> Usages = new Dictionary<string, VertexElementUsage> {
            { "POSITION", VertexElementUsage.Position }, { "NORMAL", VertexElementUsage.Normal },
            { "COLOR", VertexElementUsage.Color }, { "TEXCOORD", VertexElementUsage.TextureCoordinate },
            { "TANGENT", VertexElementUsage.Tangent }, { "BINORMAL", VertexElementUsage.Binormal } };

        public static Effect Build(GraphicsDevice device, string source)
        {
            var pars = new List<Param>();
            var attribs = new List<string[]>();
            var techs = new List<string[]>();
            var sections = new Dictionary<string, StringBuilder>();
            var isVertex = new Dictionary<string, bool>();
            StringBuilder current = null;
            int rows = 0;
            foreach (var rawLine in source.Replace("\r", "").Split('\n'))
            {
                string line = rawLine.Trim();
                if (line.StartsWith("@"))
                {
                    var s = line.Substring(1).Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    current = sections[s[1]] = new StringBuilder();
                    isVertex[s[1]] = s[0] == "vertex";
                    continue;
                }
                if (current != null) { current.Append(rawLine).Append('\n'); continue; }
                if (line.Length == 0 || line.StartsWith("//")) continue;
                var t = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (t[0] == "param")
                {
                    var p = new Param { Type = t[1], Name = t[2], Row = rows };
                    int n = Size(p.Type);
                    if (n > 0)
                    {
                        p.Init = new float[n];
                        for (int i = 0; i < n; i++)
                            p.Init[i] = 3 + i < t.Length ? float.Parse(t[3 + i], System.Globalization.CultureInfo.InvariantCulture)
                                : (n == 16 && i % 5 == 0 ? 1 : 0);
                        rows += n == 16 ? 4 : 1;
                    }
                    pars.Add(p);
                }
                else if (t[0] == "attribute") attribs.Add(t);
                else if (t[0] == "technique") techs.Add(t);
                else throw new InvalidDataException("Effect text: unknown line '" + line + "'");
            }

            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(Encoding.ASCII.GetBytes("MGFX"));
            w.Write((byte)10);
            w.Write((byte)0);
            uint key = 2166136261;
            foreach (char c in source) key = (key ^ c) * 16777619;
            w.Write((int)key);

            // One constant buffer, "Params", holding every non-texture parameter.
            var values = pars.FindAll(p => p.Init != null);
            var textures = pars.FindAll(p => p.Init == null);
            w.Write(values.Count > 0 ? 1 : 0);
            if (values.Count > 0)
            {
                w.Write("Params");
                w.Write((short)(rows * 16));
                w.Write(values.Count);
                foreach (var p in values) { w.Write(pars.IndexOf(p)); w.Write((ushort)(p.Row * 16)); }
            }

            // Shaders: the sections the techniques use, in order of first use.
            var shaderNames = new List<string>();
            foreach (var t in techs)
                for (int i = 2; i < 4; i++)
                    if (!shaderNames.Contains(t[i])) shaderNames.Add(t[i]);
            w.Write(shaderNames.Count);
            foreach (var name in shaderNames)
            {
                bool vs = isVertex[name];
                var pre = new StringBuilder();
                if (values.Count > 0) pre.Append("uniform vec4 Params[" + rows + "];\n");
                foreach (var p in values)
                    pre.Append("#define " + p.Name + " " + (p.Type == "float4x4"
                        ? string.Format("mat4(Params[{0}],Params[{1}],Params[{2}],Params[{3}])", p.Row, p.Row + 1, p.Row + 2, p.Row + 3)
                        : "Params[" + p.Row + "]" + new[] { ".x", ".xy", ".xyz", "" }[Size(p.Type) - 1]) + "\n");
                if (vs)
                {
                    foreach (var a in attribs) pre.Append("attribute " + a[1] + " " + a[2] + ";\n");
                    pre.Append("#define main gc_main\n");
                }
                else
                    foreach (var p in textures) pre.Append("uniform sampler2D " + p.Name + ";\n");
                string body = sections[name].ToString();
                var version = Regex.Match(body, @"^\s*#version[^\n]*\n");
                string glsl = version.Value + pre + body.Substring(version.Length) + (vs ? "\n#undef main\nuniform vec4 posFixup;\n" +
                    "void main() { gc_main(); gl_Position.y = gl_Position.y * posFixup.y; gl_Position.xy += posFixup.zw * gl_Position.ww; }\n" : "");
                var bytes = Encoding.ASCII.GetBytes(glsl);
                w.Write(vs);
                w.Write(bytes.Length);
                w.Write(bytes);
                w.Write((byte)(vs ? 0 : textures.Count));
                if (!vs)
                    for (int i = 0; i < textures.Count; i++)
                    {
                        w.Write((byte)0); w.Write((byte)i); w.Write((byte)i); w.Write(false);
                        w.Write(textures[i].Name); w.Write((byte)pars.IndexOf(textures[i]));
                    }
                w.Write((byte)(values.Count > 0 ? 1 : 0));
                if (values.Count > 0) w.Write((byte)0);
                w.Write((byte)(vs ? attribs.Count : 0));
                if (vs)
                    foreach (var a in attribs)
                    {
                        var m = Regex.Match(a[3], @"^([A-Z]+)(\d*)$");
                        w.Write(a[2]);
                        w.Write((byte)Usages[m.Groups[1].Value]);
                        w.Write((byte)(m.Groups[2].Length > 0 ? int.Parse(m.Groups[2].Value) : 0));
                        w.Write((short)0);
                    }
            }

            w.Write(pars.Count);
            foreach (var p in pars)
            {
                int n = Size(p.Type);
                w.Write((byte)(n == 0 ? EffectParameterClass.Object : n == 1 ? EffectParameterClass.Scalar
                    : n == 16 ? EffectParameterClass.Matrix : EffectParameterClass.Vector));
                w.Write((byte)(n == 0 ? EffectParameterType.Texture2D : EffectParameterType.Single));
                w.Write(p.Name);
                w.Write("");
                w.Write(0);
                w.Write((byte)(n == 0 ? 0 : n == 16 ? 4 : 1));
                w.Write((byte)(n == 0 ? 0 : n == 16 ? 4 : n));
                w.Write(0);
                w.Write(0);
                if (n > 0) foreach (float f in p.Init) w.Write(f);
            }

            w.Write(techs.Count);
            foreach (var t in techs)
            {
                w.Write(t[1]); w.Write(0); w.Write(1);
                w.Write("P0"); w.Write(0);
                w.Write(shaderNames.IndexOf(t[2])); w.Write(shaderNames.IndexOf(t[3]));
                w.Write(false); w.Write(false); w.Write(false);
            }
            w.Write(Encoding.ASCII.GetBytes("MGFX"));
            return new Effect(device, ms.ToArray());
        }

        static int Size(string type)
        {
            switch (type)
            {
                case "float": return 1;
                case "float2": return 2;
                case "float3": return 3;
                case "float4": return 4;
                case "float4x4": return 16;
                case "texture": return 0;
                default: throw new InvalidDataException("Effect text: unknown parameter type " + type);
            }
        }
    }
}
