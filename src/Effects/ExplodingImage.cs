using System.Drawing;
using OpenTK;
using Utils;

namespace Effects
{
    /// <summary>
    /// A picture made of one particle per pixel. It holds still while the scene's cue is 0 and
    /// flies apart from cue 1 on, each particle along its own direction.
    /// </summary>
    public class ExplodingImage : ParticleEngine, Actor
    {
        private int width;
        private int height;
        private float x;
        private float y;
        private float spacing;
        private float z_pos = 0.0f;

        public float ZPos
        {
            get { return z_pos; }
            set { z_pos = value; }
        }

        public ExplodingImage(int id, int width, int height, float x, float y, float spacing, Texture tex, float point_size)
            : base(id, width * height, tex)
        {
            this.width = width;
            this.height = height;
            this.x = x;
            this.y = y;
            this.spacing = spacing;
            PointSize = point_size;
        }

        /// <summary>
        /// Reads width by height pixels of the image; a pixel's colour, alpha included, becomes its
        /// particle's colour, so fully transparent pixels stay invisible.
        /// </summary>
        public void Load(string fn)
        {
            base.Load(false, false, false, false);
            using (Bitmap bitmap = new Bitmap(fn))
            {
                for (int row = 0; row < height; row++)
                {
                    for (int col = 0; col < width; col++)
                    {
                        System.Drawing.Color c = bitmap.GetPixel(col, row);
                        Vector3 pos = new Vector3(x + col * spacing, y - row * spacing, z_pos);
                        Vector4 rgba = new Vector4(c.R / 255.0f, c.G / 255.0f, c.B / 255.0f, c.A / 255.0f);
                        CreateParticle(row * width + col, pos, Direction, rgba, false, true, false, false);
                    }
                }
            }
            vbo.BufferMeshData(particles, null);
        }

        public new void Update(string scene, int cue, long time)
        {
            if (cue == 0)
                timer.Update(scene, cue, time);
            else
                base.Update(scene, cue, time);
        }
    }
}
