using System.Collections.Generic;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using TexLib;
using Utils;

namespace Effects
{
    /// <summary>
    /// Subtitles: one line for each scene and cue of the schedule, written centred near the bottom
    /// of the screen. A scene and cue with no line keeps the line shown before.
    /// </summary>
    public class SubtitleDude : Actor
    {
        private static Dictionary<string, string> lines = new Dictionary<string, string>
        {
            { "amazon 0", "Deep in the amazon the giraffes roam free" },
            { "storgiraff 0", "One of them grew bigger than the rest" },
            { "nova 0", "Then a star blew up" },
            { "nova 3", "and tore a tunnel through space" },
            { "nova 5", "Something is wrong with the tunnel" },
            { "greetings 0", "A word to our friends" },
            { "greetings 1", "and to the hamsters" },
            { "greetings 2", "and to the giraffes" },
            { "greetings 3", "and to you" },
            { "egg 0", "Out of the dust an egg was born" },
        };

        private int id;
        private int width;
        private int height;
        private TextureFont font;
        private string line = "";

        public int Id
        {
            get { return id; }
        }

        public bool IsLoaded
        {
            get { return true; }
        }

        public SubtitleDude(int id, int width, int height, TextureFont font)
        {
            this.id = id;
            this.width = width;
            this.height = height;
            this.font = font;
        }

        public void Load(string fn)
        {
        }

        public void Update(string scene, int cue, long time)
        {
            string next;
            if (lines.TryGetValue(scene + " " + cue, out next))
                line = next;
        }

        public void Render()
        {
            WriteCentred(font, line, width, height, 40.0f - height / 2.0f, 24.0f);
        }

        public void CleanUp()
        {
        }

        /// <summary>
        /// Writes the text centred across a width by height screen at height y from its centre,
        /// glyph_size pixels a glyph, in an orthographic projection that is put back afterwards.
        /// </summary>
        public static void WriteCentred(TextureFont font, string text, int width, int height, float y, float glyph_size)
        {
            GL.MatrixMode(MatrixMode.Projection);
            GL.PushMatrix();
            Matrix4 ortho_projection = Matrix4.CreateOrthographic(width, height, -1.0f, 1.0f);
            GL.LoadMatrix(ref ortho_projection);
            GL.MatrixMode(MatrixMode.Modelview);
            GL.PushMatrix();
            GL.LoadIdentity();

            if (StoreState.PushDepth())
                GL.Disable(EnableCap.DepthTest);
            if (!StoreState.PushBlend())
                GL.Enable(EnableCap.Blend);
            StoreState.PushBlendingFactor();
            GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
            GL.Color4(1.0f, 1.0f, 1.0f, 1.0f);

            GL.Translate(-text.Length * glyph_size / 2.0f, y, 0.0f);
            GL.Scale(glyph_size, glyph_size, 1.0f);
            font.WriteString(text);

            StoreState.PopBlendingFactor();
            StoreState.PopBlend();
            StoreState.PopDepth();

            GL.MatrixMode(MatrixMode.Projection);
            GL.PopMatrix();
            GL.MatrixMode(MatrixMode.Modelview);
            GL.PopMatrix();
        }
    }
}
