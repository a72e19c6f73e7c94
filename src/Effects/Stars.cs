using OpenTK;
using Utils;

namespace Effects
{
    /// <summary>
    /// Star field: point sprites spread over a wide box in front of the camera, drifting slowly
    /// towards it, each going back to its start when its life runs out.
    /// </summary>
    public class Stars : ParticleEngine, Actor
    {
        public Stars(int id, int num, Texture tex)
            : base(id, num, tex)
        {
            // Positions are Location scaled per component by a factor from the span, so the box
            // is x in [-20, 20), y in [-12, 12) and z from -28.5 to -1.5.
            Location = new Vector3(20.0f, 12.0f, -15.0f);
            span_loc_from = new Vector3(-1.0f, -1.0f, 0.1f);
            span_loc_to = new Vector3(1.0f, 1.0f, 1.9f);
            // Only the z component moves, by 0.025 to 0.075 per update.
            Direction = new Vector3(0.0f, 0.0f, 0.05f);
            span_dir_from = new Vector3(1.0f, 1.0f, 0.5f);
            span_dir_to = new Vector3(1.0f, 1.0f, 1.5f);
            Color = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);
            span_col_from = new Vector4(0.6f, 0.6f, 0.8f, 0.5f);
            span_col_to = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);
            // Lives of 3 to 300 updates, all positive so that every star moves.
            life = 300.0f;
            span_life_from = 0.01f;
            span_life_to = 1.0f;
            Aging = 1.0f;
            PointSize = 4.0f;
        }

        public void Load(string fn)
        {
            base.Load();
        }
    }
}
