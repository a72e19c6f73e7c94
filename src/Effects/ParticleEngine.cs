/*
 * Runs a point-sprite particle system. Load builds one vertex and one ParticleData per particle,
 * randomizes each around the engine's base values within the span fields, and uploads the vertices
 * into a streaming VBO. Each Update ages every particle by Aging. Expired particles are reset to
 * their start state; the rest move by their direction and lose some alpha, and then the vertices
 * are re-buffered. Render draws the particles as additively blended, textured point sprites,
 * saving and restoring GL state through StoreState around the draw. Load must run in a GL context
 * before Update or Render, and CleanUp releases the GPU objects.
 */
using System;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using Utils;
using VBO;

namespace Effects
{
    public class ParticleEngine
    {
        protected ActorTimer timer;
        /// <summary>
        /// Base lifetime, in the same units as Aging. Update also divides DimFactor by it, so with
        /// life 10 and DimFactor 0.5 the alpha drops by 0.05 per update.
        /// </summary>
        protected float life = 10.0f;
        protected bool is_loaded = false;
        protected int id;
        /// <summary>
        /// particledata and particles are parallel arrays indexed by particle number. The first
        /// holds simulation state; the second holds the position and color that are uploaded to the
        /// VBO.
        /// </summary>
        protected ParticleData[] particledata;
        protected VertexVC[] particles;
        protected Utils.Texture particle_tex;
        private float point_size;
        protected int num_particles;
        private Random r;
        protected string tex_fn;
        private int textureId;
        protected VertexBufferObjectILVC vbo;
        /// <summary>
        /// Base color that each particle's randomized color is scaled from, component by component.
        /// </summary>
        protected Vector4 color = new Vector4(0.33f, 0.45f, 1.0f, 0.5f);
        /// <summary>
        /// Randomizing multiplies each component by a factor, so with the default zero location
        /// every particle starts at the origin whatever the span.
        /// </summary>
        protected Vector3 location = new Vector3(0.0f, 0.0f, 0.0f);
        protected Vector3 direction = new Vector3(1.0f,1.0f,1.0f);
        /// <summary>
        /// Aging and dimfactor both default to 0, so until they are set particles never expire and
        /// never fade.
        /// </summary>
        protected float aging = 0.0f;
        protected float dimfactor = 0.0f;
        protected Vector3 span_dir_from;
        protected Vector3 span_dir_to;
        protected Vector3 span_loc_from;
        protected Vector3 span_loc_to;
        protected Vector4 span_col_from;
        protected Vector4 span_col_to;
        /// <summary>
        /// Working range read by randomize_vector. CreateParticle overwrites it before each
        /// randomized quantity, so it only holds the range of whichever one was randomized last.
        /// </summary>
        protected Vector4 r_span_from;
        protected Vector4 r_span_to;
        /// <summary>
        /// Life is scaled by a random factor in [span_life_from, span_life_to), so with the
        /// defaults a particle's life lies in [0, life).
        /// </summary>
        protected float span_life_from = 0.0f;
        protected float span_life_to = 1.0f;
        public bool IsLoaded { get { return is_loaded; } }
        public int Id { get { return id; } }
        protected float Life
        {
            get { return life; }
        }
        public float PointSize
        {
            get { return point_size; }
            // The stored value is whatever GLFunctions.ValidPointSize returns for the request, the
            // same filter Init applies to the default of 10.
            set { point_size = GLFunctions.ValidPointSize(value); }
        }
        public Vector4 Color
        {
            set { color = value; }
            get { return color; }
        }
        public Vector3 Location
        {
            set { location = value; }
            get { return location; }
        }
        public Vector3 Direction
        {
            set { direction = value; }
            get { return direction; }
        }

        public float Aging
        {
            set { aging = value; }
            get { return aging; }
        }
        public float DimFactor
        {
            set { dimfactor = value; }
            get { return dimfactor; }
        }
        public Vector3 SpanDirFrom
        {
            set { span_dir_from = value; }
        }
        public Vector3 SpanDirTo
        {
            set { span_dir_to = value; }
        }

        /// <summary>
        /// Only the file name is recorded here; Load reads the texture, because that needs a GL
        /// context.
        /// </summary>
        public ParticleEngine(int id,int num_particles, string tex_fn="img/jaggu.png")
        {
            this.id = id;
            this.num_particles = num_particles;
            this.tex_fn = tex_fn;
            particle_tex = null;
            Init();
        }

        /// <summary>
        /// Load skips file loading because particle_tex is already set. CleanUp still deletes this
        /// texture, so the engine takes ownership of it.
        /// </summary>
        public ParticleEngine(int id, int num_particles,Utils.Texture particle_tex)
        {
            this.id = id;
            this.num_particles = num_particles;
            this.particle_tex = particle_tex;
            Init();
        }


        /// <summary>
        /// The default spans run from -1 to 1 per component, so each randomized component is its
        /// base value times a factor in [-1, 1).
        /// </summary>
        private void Init()
        {
            timer = new ActorTimer();
            point_size = GLFunctions.ValidPointSize(10.0f);
            r = new Random();
            span_dir_from = new Vector3(-1.0f, -1.0f, -1.0f);
            span_col_from = new Vector4(-1.0f, -1.0f, -1.0f, -1.0f);
            span_loc_from = new Vector3(-1.0f, -1.0f, -1.0f);
            span_dir_to = new Vector3(1.0f, 1.0f, 1.0f);
            span_loc_to = new Vector3(1.0f, 1.0f, 1.0f);
            span_col_to = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);

            r_span_from = new Vector4(-1.0f, -1.0f, -1.0f, -1.0f);
            r_span_to = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);

        }

        public void Load(bool r_pos = true,bool r_dir = true, bool r_color = true, bool r_life = true)
        {
            //Create the particles
            particles = new VertexVC[num_particles];
            particledata = new ParticleData[num_particles];
            // Every particle starts from the current Location, Direction and Color, so set those
            // before calling Load.
            for (int a = 0; a < num_particles; a++)
            {
                CreateParticle(a, r_pos, r_dir, r_color, r_life);
            }
            //load the texture
            if (tex_fn != "")
            {
                // A file is read only when no texture was passed in and tex_fn is not empty.
                if (particle_tex == null)
                {
                    particle_tex = new Utils.Texture(tex_fn, TextureUnit.Texture0, 0, 0);
                    particle_tex.Unbind();
                }
            }

            //Create the VBO
            is_loaded = true;
            // StreamDraw suits a buffer that Update re-uploads on every call.
            vbo = new VertexBufferObjectILVC(BufferUsageHint.StreamDraw, false);
            vbo.BufferMeshData(particles, null);
        }

        protected void CreateParticle(int i, bool randomize_pos=true, bool randomize_dir = true, bool randomize_color= true, bool randomize_life=true)
        {
            // Uses the engine's current base values, so Update and Load share one source of
            // defaults.
            CreateParticle(i, this.location, this.direction, this.color,randomize_pos, randomize_dir, randomize_color, randomize_life);
        }

        /**
         * Create a single particle
         * @param i  index of particle to create
         * @param pos  position of particle - Randomized
         * @param dir  direction of particle Randomized
         * @param col  color of particle - Randomized
         * */
        protected void CreateParticle(int i, Vector3 pos, Vector3 dir, Vector4 col, bool randomize_pos=true, bool randomize_dir = true, bool randomize_color = true, bool randomize_life=true)
        {
            float l = life;
            // Each quantity gets its own span just before randomize_vector runs. Vector4(Vector3)
            // sets W to 0, which the Vector3 overload never reads. Example: span -1 to 1, base
            // direction 1 and a draw of 0.75 give 0.75·2 − 1 = 0.5.
            if (randomize_dir == true)
            {
                r_span_from = new Vector4(span_dir_from);
                r_span_to = new Vector4(span_dir_to);
                dir = randomize_vector(dir);
            }
            if (randomize_color == true)
            {
                // The color span is used with its W, so alpha is randomized too.
                r_span_from = span_col_from;
                r_span_to = span_col_to;
                col = randomize_vector(col);
            }
            if (randomize_pos == true)
            {
                r_span_from = new Vector4(span_loc_from);
                r_span_to = new Vector4(span_loc_to);
                pos = randomize_vector(pos);
            }
            if (randomize_life == true)
                l = randomize_float(l);

            VertexVC v = new VertexVC();
            v.Position = pos;
            v.Color = col;
            // The starting position, color and life are kept so that Rejuvenate restores this
            // particle's first state rather than rolling new values.
            ParticleData d = new ParticleData(pos, dir, col, l);
            particledata[i] = d;
            particles[i] = v;
        }

        /// <summary>
        /// Requires Load first, since it reads particledata, particles and vbo. Motion is per call,
        /// and the time argument only goes to the timer.
        /// </summary>
        public void Update(string scene,int cue, long time)
        {
            timer.Update(scene,cue,time);
            for (int a = 0; a < num_particles; a++)
            {
                ParticleData d = particledata[a];
                VertexVC v = particles[a];
                // ParticleData is a class, so this write changes the entry held in particledata.
                d.Life -= aging;
                if (d.Life <= 0)
                {
                    // Rejuvenate resets the life, and the vertex goes back to the saved start
                    // position and color.
                    particles[a] = d.Rejuvenate(particles[a]);
                }
                else
                {
                    // Only alpha fades; the RGB channels keep their values.
                    Vector3 pos = v.Position + d.Dir;
                    Vector4 col = new Vector4(v.Color.X, v.Color.Y, v.Color.Z, v.Color.W - dimfactor / life);
                    particles[a] = new VertexVC
                    {
                        Position = pos, Color = col
                    };
                }
            }
            // Re-uploads the whole particle range, index 0 to num_particles.
            vbo.BufferSomeMeshData(0, num_particles);
        }

        public void Render()
        {
            GL.PushMatrix();
            // When PushDepthMask reports true, depth writes are turned off so that additive
            // sprites do not hide one another.
            if (StoreState.PushDepthMask())
            {
                GL.DepthMask(false);
            }
            if (particle_tex != null)
                particle_tex.Bind();
            if (!StoreState.PushBlend())
                GL.Enable(EnableCap.Blend);
            StoreState.PushBlendingFactor();
            // Additive blending: each sprite adds its alpha-weighted color to the framebuffer.
            GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.One);
            // GL scales point size by sqrt(1/(a + b·d + c·d²)), where d is eye distance. Here a =
            // 0.5, b = 0 and c = 0.01, so at d = 0 a sprite is about 1.41 times point_size and at
            // d = 10 about 0.82 times.
            float[] params_threeway = new float[3];
            params_threeway[0] = 0.5f;
            params_threeway[2] = 0.01f;
            GL.PointParameter(PointParameterName.PointDistanceAttenuation, params_threeway);
            GL.PointSize(point_size);
            GL.PointParameter(PointParameterName.PointFadeThresholdSize, 60.0f);
            GL.Enable(EnableCap.PointSprite);

            //Affect gl_TexCoord[0], the texture coordinates
            if (StoreState.PushTexCoordReplaceMode() != All.One)
                GL.TexEnv(TextureEnvTarget.PointSprite, TextureEnvParameter.CoordReplace, 1.0f);

            // Modulate multiplies the texture by the vertex color, so the per-particle color and
            // alpha tint the sprite.
            if ((int)StoreState.PushTexEnvMode() != (int)TextureEnvMode.Modulate)
                GL.TexEnv(TextureEnvTarget.TextureEnv, TextureEnvParameter.TextureEnvMode, (int)TextureEnvMode.Modulate);

            vbo.Render(BeginMode.Points);

            if (particle_tex != null)
                particle_tex.Unbind();
            GL.Disable(EnableCap.PointSprite);
            // Restores the state saved by the Push calls above, so later drawing sees the settings
            // that were in place before.
            StoreState.PopBlend();
            StoreState.PopBlendingFactor();
            StoreState.PopDepthMask();
            StoreState.PopTexEnvMode();
            StoreState.PopTexCoordReplaceMode();
            GL.PopMatrix();
        }

        /// <summary>
        /// Deletes the GPU objects; Update and Render need another Load before they are used again.
        /// </summary>
        public void CleanUp()
        {
            if (vbo != null)
                vbo.Delete();
            if (particle_tex != null)
                particle_tex.Delete();
        }

        private Vector3 randomize_vector(Vector3 vec)
        {
            // Example: with span -1 to 1, d is 2, so a draw of 0.25 gives factor −0.5 and a base
            // of 0.4 becomes −0.2.
            Vector4 d = r_span_to - r_span_from;
            Vector3 rndvec = new Vector3(
                (float)(r.NextDouble() * d.X + r_span_from.X) * vec.X,
                (float)(r.NextDouble() * d.Y + r_span_from.Y) * vec.Y,
                (float)(r.NextDouble() * d.Z + r_span_from.Z) * vec.Z
            );

            return rndvec;
        }

        private Vector4 randomize_vector(Vector4 vec)
        {
            Vector4 d = r_span_to - r_span_from;
            Vector4 rndvec = new Vector4(
                (float)(r.NextDouble() * d.X + r_span_from.X) * vec.X,
                (float)(r.NextDouble() * d.Y + r_span_from.Y) * vec.Y,
                (float)(r.NextDouble() * d.Z + r_span_from.Z) * vec.Z,
                (float)(r.NextDouble() * d.W + r_span_from.W) * vec.W
            );
            return rndvec;
        }

        private float randomize_float(float v)
        {
            // Example: with the default span 0 to 1 and life 10, a draw of 0.3 yields a life of 3.
            float rnd = span_life_to - span_life_from;
            float rndf = (float)(r.NextDouble() * rnd + span_life_from) * v;
            return rndf;
        }


    }

    /// <summary>
    /// Per-particle simulation state: current direction and remaining life, plus the start
    /// position, color and life that Rejuvenate restores.
    /// </summary>
    public class ParticleData
    {
        private Vector3 dir;
        private float life;
        private float init_life;
        private Vector4 init_color;
        private Vector3 init_pos;

        public Vector3 Dir
        {
            set { dir = value; }
            get { return dir; }
        }
        public float DirX
        {
            set { dir.X = value; }
            get { return dir.X; }
        }
        public float DirY
        {
            set { dir.Y = value; }
            get { return dir.Y; }
        }
        public float DirZ
        {
            set { dir.Z = value; }
            get { return dir.Z; }
        }
        public float Life
        {
            set { life = value; }
            get { return life; }
        }

        public Vector4 InitColor
        {
            get { return init_color; }
        }

        public Vector3 InitPosition
        {
            set { init_pos = value; }
            get { return init_pos; }
        }

        //Constructor
        public ParticleData(Vector3 pos, Vector3 dir, Vector4 col, float life)
        {
            this.dir = dir;
            this.init_pos = pos;
            this.life = life;
            this.init_life = life;
            this.init_color = col;
        }

        //Functions
        public void UpdateDir(float x, float y, float z)
        {
            dir.X += x;
            dir.Y += y;
            dir.Z += z;
        }

        /// <summary>
        /// The argument is not read. The result is built entirely from the saved start state.
        /// </summary>
        public VertexVC Rejuvenate(VertexVC p)
        {
            life = init_life;
            return new VertexVC { Color = init_color, Position = init_pos };
        }
    }
}
