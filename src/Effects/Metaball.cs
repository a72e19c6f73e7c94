/*
 * Gives a field value that falls off with squared distance from a center, scaled by diam.
 */
using OpenTK;

namespace Effects
{
    public class Metaball
    {
        Vector3 center;
        float diam;

        public Vector3 Center { get { return center; } set { center = value; } }

        public Metaball(Vector3 center, float diam = 1)
        {
            this.center = center;
            this.diam = diam;
        }

        public float GetValue(float x, float y, float z)
        {
            float dx = center.X - x;
            float dy = center.Y - y;
            float dz = center.Z - z;

            float r = dx * dx + dy * dy + dz * dz;
            
            float value;
            // At the center it returns 1 instead of dividing by zero; elsewhere, e.g. diam 1 at
            // distance 2 gives 1/4 = 0.25.
            if (r == 0)
                value = 1;
            else value = diam / (dx * dx + dy * dy + dz * dz);

            return value;
        }
    }
}
