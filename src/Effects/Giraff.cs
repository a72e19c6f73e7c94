using OpenTK.Graphics.OpenGL;
using Utils;
using VBO;

namespace Effects
{
    /// <summary>
    /// The big giraffe: a mesh drawn large in front of the camera, turning with time.
    /// </summary>
    public class Giraff : Actor
    {
        private int id;
        private bool is_loaded = false;
        private ActorTimer timer;
        private VertexBufferObject mesh;
        private Texture tex;

        public int Id
        {
            get { return id; }
        }

        public bool IsLoaded
        {
            get { return is_loaded; }
        }

        public Giraff(int id)
        {
            this.id = id;
            timer = new ActorTimer();
        }

        /// <summary>
        /// Reads the mesh the same way OnLoad reads the small one, and uses the shared "giraff"
        /// texture.
        /// </summary>
        public void Load(string fn)
        {
            mesh = new VertexBufferObjectSep("V3N3T2", BufferUsageHint.StaticDraw);
            mesh.LoadFromFile(fn, true);
            tex = SharedData.GetTexture("giraff");
            is_loaded = true;
        }

        public void Update(string scene, int cue, long time)
        {
            timer.Update(scene, cue, time);
        }

        public void Render()
        {
            tex.Bind();
            GL.Color4(1.0f, 1.0f, 1.0f, 1.0f);
            GL.PushMatrix();
            GL.Translate(0.0f, 0.0f, -8.0f);
            // 30 degrees a second about the vertical axis, tipped forward so the top shows.
            GL.Rotate(20.0f, 1.0f, 0.0f, 0.0f);
            GL.Rotate(timer.TimeNow * 0.03f, 0.0f, 1.0f, 0.0f);
            GL.Scale(2.5f, 2.5f, 2.5f);
            mesh.Render();
            GL.PopMatrix();
            tex.Unbind();
        }

        public void CleanUp()
        {
            mesh.Delete();
        }
    }
}
