using OpenTK.Graphics.OpenGL;
using Utils;
using VBO;

namespace Effects
{
    /// <summary>
    /// The amazon forest: copies of the shared small giraffe mesh in two rows either side of the
    /// camera's path, moving past it and coming round again at the far end.
    /// </summary>
    public class Amazon : Actor
    {
        private int id;
        private int count;
        private bool is_loaded = false;
        private ActorTimer timer;
        private VertexBufferObject spruce;
        private Texture tex;

        public int Id
        {
            get { return id; }
        }

        public bool IsLoaded
        {
            get { return is_loaded; }
        }

        public Amazon(int id, int count)
        {
            this.id = id;
            this.count = count;
            timer = new ActorTimer();
        }

        /// <summary>
        /// Takes the mesh and texture that OnLoad registers; the file name is not used.
        /// </summary>
        public void Load(string fn)
        {
            spruce = SharedData.GetVBO("giraffsmall");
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
            for (int i = 0; i < count; i++)
            {
                // The copies are spaced evenly over 25 units of depth and move 4 units a second;
                // one that passes the camera starts again 25 units further away.
                float z = -26.0f + (i * 25.0f / count + timer.TimeNow * 0.004f) % 25.0f;
                GL.PushMatrix();
                GL.Translate(i % 2 == 0 ? -3.0f : 3.0f, -1.5f, z);
                GL.Rotate(i * 36.0f, 0.0f, 1.0f, 0.0f);
                spruce.Render();
                GL.PopMatrix();
            }
            tex.Unbind();
        }

        /// <summary>
        /// The mesh and texture are shared with other actors, so they are not deleted here.
        /// </summary>
        public void CleanUp()
        {
        }
    }
}
