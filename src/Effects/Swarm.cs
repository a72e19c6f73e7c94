using System;
using OpenTK.Graphics.OpenGL;
using Utils;
using VBO;

namespace Effects
{
    /// <summary>
    /// Copies of a mesh circling the centre of the scene at evenly spread phases, each turning
    /// with time.
    /// </summary>
    public class Swarm : Actor
    {
        private int id;
        private int count;
        private bool is_loaded = false;
        private ActorTimer timer;
        private Texture tex;
        private VertexBufferObject vbo;

        public int Id
        {
            get { return id; }
        }

        public bool IsLoaded
        {
            get { return is_loaded; }
        }

        public Swarm(int id, int count, Texture tex, VertexBufferObject vbo)
        {
            this.id = id;
            this.count = count;
            this.tex = tex;
            this.vbo = vbo;
            timer = new ActorTimer();
        }

        /// <summary>
        /// The mesh and texture come loaded with the constructor; the file name is not used.
        /// </summary>
        public void Load(string fn)
        {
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
                // One turn round the centre takes about 6.3 s, at a radius of 3.5.
                double angle = timer.TimeNow / 1000.0 + i * 2.0 * Math.PI / count;
                GL.PushMatrix();
                GL.Translate(3.5 * Math.Cos(angle), 0.8 * Math.Sin(2.0 * angle), 3.5 * Math.Sin(angle));
                GL.Rotate(timer.TimeNow * 0.1f, 1.0f, 1.0f, 0.0f);
                GL.Scale(0.6f, 0.6f, 0.6f);
                vbo.Render();
                GL.PopMatrix();
            }
            tex.Unbind();
        }

        /// <summary>
        /// The mesh and texture are shared, so they are not deleted here.
        /// </summary>
        public void CleanUp()
        {
        }
    }
}
