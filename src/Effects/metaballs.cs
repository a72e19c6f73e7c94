using System;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using OpenTK.Input;
using VBO;

namespace Effects
{
    /// <summary>
    /// An effect using Metaballs to produce a wavy potentially chaotic display of motion.
    /// </summary>
	public class Metaballs : Isosurface, Actor
    {
        /// <summary>
        /// The metaballs.
        /// </summary>
        Metaball[] balls;
        /// <summary>
        /// The actor ID.
        /// </summary>
        int id;
        /// <summary>
        /// The event frame timer for this actor.
        /// </summary>
        ActorTimer timer;

        /// <summary>
        /// Gets the actor ID.
        /// </summary>
        public int Id { get { return id; } }
        /// <summary>
        /// Gets a value indicating whether this <see cref="T:Effects.Metaballs"/> is loaded.
        /// </summary>
        public bool IsLoaded { get { return is_loaded; } }

        bool is_loaded = false;
        bool first = true;

        public Metaballs(int id)
        {
            this.id = id;
            
            // four metaballs
            balls = new Metaball[4];
            balls[0] = new Metaball(new Vector3(0.5f, 0, 1), 0.2f);
            balls[1] = new Metaball(new Vector3(-0.5f, 0, 0), 0.2f);
            balls[2] = new Metaball(new Vector3(0, 0.5f, 0), 0.2f);
            balls[3] = new Metaball(new Vector3(-0.5f, -0.5f, 0), 0.2f);

            timer = new ActorTimer();
        }

        /// <summary>
        /// The grid is 40 by 40 by 20 cells over a 5-unit cube centred on the origin; the file name
        /// argument is not used.
        /// </summary>
        public void Load(string fn = "")
        {
            // generate the field (voxel grid)
            GenerateField(new Vector3(40, 40, 20), new Vector3(-2.5f, -2.5f, -2.5f), new Vector3(2.5f, 2.5f, 2.5f));
            // produce the isosurface
            AssignScalars();
            ComputeGradients();
            TetrahedeIt();
            is_loaded = true;
        }

        /// <summary>
        /// Gets the value of the isosurface at a certain point.
        /// </summary>
        /// <returns>The value.</returns>
        /// <param name="x">X.</param>
        /// <param name="y">The y coordinate.</param>
        /// <param name="z">The z coordinate.</param>
        public float GetValue(float x, float y, float z)
        {
            float val = 0;

            for (int i = 0; i < balls.Length; i++)
                val += balls[i].GetValue(x, y, z);

            return val;
        }

        /// <summary>
        /// Assigns the field value at each grid point to its scalar in the vertex data.
        /// </summary>
        public void AssignScalars()
        {
            // The scalar writes start past num_points*3 position floats plus 3, so the first
            // scalar sits at offset+0 and each later one 4 floats on.
            int offset = num_points * 3 + 3;
            for (int i = vertices.Length, j = 0, k = offset; k < i; k += 4)
            {
                // The field value at a grid point is the sum of the four ball contributions at
                // that point.
                vertices[k] = GetValue(vertices[j], vertices[j + 1], vertices[j + 2]);

                j += 3;
            }
            first = false;
        }

        /// <summary>
        /// Update the specified scene, cue and time.
        /// </summary>
        /// <param name="scene">The scene name.</param>
        /// <param name="cue">The cue number within the scene, used to update additional parameters.</param>
        /// <param name="time">The time.</param>
        public void Update(string scene, int cue, long time)
        {
            base.Update();
            
            timer.Update(scene, cue, time);

            for (int i = 0; i < balls.Length; i++)
            {
                // Each ball drifts on a small circle of radius 1/50 per call, phase-shifted by 2
                // radians per ball index; since the offset is added every frame, the centres keep
                // moving rather than orbiting a fixed point.
                Vector3 tmp = balls[i].Center; tmp.X += (float)Math.Cos(i * 2 + time / 1000f) / 50; tmp.Y += (float)Math.Sin(i * 2 + time / 1000f) / 50;
                balls[i].Center = tmp;
            }

            // Scalars must be refreshed before gradients, because the gradients are computed from
            // the new field values.
            AssignScalars();
            ComputeGradients();

            // Only the vertex range starting after the position block is re-uploaded each frame,
            // num_points*4 vertices from index num_points*3.
            vbo_tetr.BufferSomeMeshData(num_points * 3, num_points * 4);
        }

        public void CleanUp()
        {
            base.CleanUp();
        }
    }
}
