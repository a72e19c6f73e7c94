using OpenTK.Graphics.OpenGL;
using Utils;

namespace Effects
{
    /// <summary>
    /// The ninja hamster: a picture on a quad that jumps on every beat of the music and faces the
    /// other way on every other beat.
    /// </summary>
    public class Ninja : Actor
    {
        private int id;
        private bool is_loaded = false;
        private ActorTimer timer;
        private Texture tex;
        private float jump = 0.0f;

        public int Id
        {
            get { return id; }
        }

        public bool IsLoaded
        {
            get { return is_loaded; }
        }

        public Ninja(int id)
        {
            this.id = id;
            timer = new ActorTimer();
        }

        public void Load(string fn)
        {
            tex = new Texture(fn);
            tex.Unbind();
            is_loaded = true;
        }

        /// <summary>
        /// A beat sets the jump to its full height; between beats it falls back by a fifth per
        /// update.
        /// </summary>
        public void Update(string scene, int cue, long time)
        {
            timer.Update(scene, cue, time);
            jump = timer.IsOnBeat() ? 1.0f : jump * 0.8f;
        }

        public void Render()
        {
            float facing = timer.CurrentBeat() % 2 == 0 ? 1.0f : -1.0f;

            tex.Bind();
            GL.Color4(1.0f, 1.0f, 1.0f, 1.0f);
            if (!StoreState.PushBlend())
                GL.Enable(EnableCap.Blend);
            StoreState.PushBlendingFactor();
            GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);

            GL.PushMatrix();
            GL.Translate(0.0f, jump - 1.0f, -6.0f);
            GL.Scale(facing * 1.5f, 1.5f, 1.0f);
            GL.Begin(PrimitiveType.Quads);
            GL.TexCoord2(0.0f, 1.0f); GL.Vertex2(-1.0f, -1.0f);
            GL.TexCoord2(1.0f, 1.0f); GL.Vertex2(1.0f, -1.0f);
            GL.TexCoord2(1.0f, 0.0f); GL.Vertex2(1.0f, 1.0f);
            GL.TexCoord2(0.0f, 0.0f); GL.Vertex2(-1.0f, 1.0f);
            GL.End();
            GL.PopMatrix();

            StoreState.PopBlendingFactor();
            StoreState.PopBlend();
            tex.Unbind();
        }

        public void CleanUp()
        {
            tex.Delete();
        }
    }
}
