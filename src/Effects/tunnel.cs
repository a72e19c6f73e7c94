/*
 * Draws a textured tunnel mesh that slides toward the viewer and can flash a horizontal distortion
 * over itself, driven by cue numbers. The constructor loads the texture and the tunnel shader.
 * Load reads the mesh, resolves attribute locations and prepares the distortion shader and an
 * offscreen framebuffer. Update turns cues into the state fields (start, z_pos, tunnelrotate,
 * distort) that Render reads when it draws. CleanUp releases the GL objects.
 */
using System;
using VBO;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using Utils;

namespace Effects
{
    /// \brief ohjelman efektit
    public class Tunnel : VertexBufferObjectAttrib, Actor
    {
        private int id;
        private bool is_loaded;
        /// <summary>
        /// Its TimeNow drives both the shader's time uniform and the distortion schedule. ResetTime
        /// is called when cue 3 first arrives and again when the slide ends.
        /// </summary>
        private ActorTimer timer;

        // shaders
        ShaderProgram shader_distort;

        /// <summary>
        /// Offscreen target used only while distort is set: Render draws the tunnel into it, then
        /// draws its color texture through shader_distort. It is created in Load, so distortion
        /// needs Load to have run.
        /// </summary>
        FBO fbo;
        Texture tex;
        ShaderProgram shader;

        //-----------

        public int Id
        {
            get { return id; }
        }

        public bool IsLoaded
        {
            get { return is_loaded; }
        }

        // state
        bool start = false;
        /// <summary>
        /// Set once the slide toward the camera ends; from then on the shader receives rotate = 1.
        /// </summary>
        bool tunnelrotate = false;
        /// <summary>
        /// Depth the mesh is translated to. It starts far away at 20 and moves in by 0.2 on each
        /// cue-3 update until it is no longer above -0.5.
        /// </summary>
        float z_pos = 20f;
        bool distort = false;
        /// <summary>
        /// Timer reading when cue 5 was first seen; zero means not yet seen. The distortion
        /// schedule counts from this value.
        /// </summary>
        long distort_time = 0;
        bool blink = true;

        //-----------

        public Tunnel(int id, string texfn)
            : base("V3N3T2", BufferUsageHint.DynamicDraw)
        {
            this.id = id;

            timer = new ActorTimer();

            // texture 
            tex = new Texture(texfn, TextureUnit.Texture0);
            // GenerateMipmap acts on whatever is bound to Texture2D, so it has to run before
            // tex.Unbind.
            GL.GenerateMipmap(GenerateMipmapTarget.Texture2D);
            tex.Unbind();

            // shader
            shader = new ShaderProgram();
            // Link must follow both loads. LoadFromFile later needs this linked program to look up
            // attribute locations.
            shader.LoadFromString(SharedData.tunnel_vert, ShaderType.VertexShader);
            shader.LoadFromString(SharedData.tunnel_frag, ShaderType.FragmentShader);
            shader.Link();

            GLError.Query("tunnel u 1");

            GLError.Query("tunnel u 2");

            shader.DontUse();
        }

        // loads mesh and shaders
        public void Load(string fn = "mesh/sylinder3.obj")
        {
            // A second call neither reloads the mesh nor builds another framebuffer. An empty name
            // falls back to the default mesh.
            if (is_loaded == false)
            {
                if (fn == "")
                    fn = "mesh/sylinder3.obj";

                // Resolves to this class's LoadFromFile, which also queries the attribute
                // locations and sets is_loaded.
                LoadFromFile(fn, true);

                // distortion shader
                shader_distort = SharedData.GetShader("distort_horizontal");
                shader_distort.Use();
                GLError.Query("tunnel 3");
                // glUniform applies to the program in use, so the sampler rendered_texture is set
                // to unit 0 between Use and DontUse.
                shader_distort.SetUniform("rendered_texture", 0);
                GLError.Query("tunnel 4");
                shader_distort.DontUse();
                // The framebuffer is sized from SharedData's window dimensions as they are at load
                // time.
                fbo = new FBO(SharedData.window_width, SharedData.window_height);
                fbo.Init(true, false, true, FramebufferAttachment.ColorAttachment0Ext);
            }
        }

        // we override this cause of the specific layout
        public void LoadFromFile(string fn = "mesh/sylinder3.obj", bool buffernow = true)
        {
            // Declared without override, so it hides the base method rather than replacing it. The
            // base load is always asked to buffer immediately, whatever buffernow is.
            if (is_loaded)
                return;

            base.LoadFromFile(fn, true);

            // Locations can only be read from a linked program. Render later enables the arrays at
            // these locations.
            shader.Use();
            GetAttribLocations(shader);
            shader.DontUse();

            is_loaded = true;
        }

        //-----------

        public void Update(string scene, int cue, Int64 time)
        {
            // The timer is updated before the cue checks below, so TimeNow is current for them.
            timer.Update(scene, cue, time);

            // start rendering
            if (!start && cue == 3)
            {
                // The first cue-3 update only starts rendering and restarts the timer; the tunnel
                // does not move until the next one.
                start = true;
                timer.ResetTime(time);
            }
            else
            {
                // move out here
                if (cue == 3 && !tunnelrotate)
                {
                    // From 20, stepping 0.2 takes roughly 103 cue-3 updates to reach -0.5 or
                    // below. The next such update restarts the timer and turns rotation on, which
                    // stops further movement.
                    if (z_pos > -0.5f)
                    {
                        z_pos -= 0.2f;
                    }
                    else
                    {
                        timer.ResetTime(time);
                        tunnelrotate = true;
                    }
                }
            }

            // Records when cue 5 first arrives. distort is set here, but it is recomputed below in
            // the same call.
            if (distort_time == 0 && cue == 5)
            {
                distort = true;
                distort_time = timer.TimeNow;
            }
            Int64 clock = timer.TimeNow - distort_time; // ms
            if (cue == 5 && clock < 1500)
            {
                // Distortion is on for hundreds 0–2, 7 and 13–14, and off otherwise. Within the
                // 1.5 s window it therefore flashes at 0–299, 700–799 and 1300–1499 ms. For
                // example, clock 450 gives 4 and turns it off.
                int clock_100 = (int)clock / 100;

                if ((clock_100 >= 3 && clock_100 <= 6) || (clock_100 >= 8 && clock_100 <= 12) || (clock_100 >= 15))
                {
                    distort = false;
                }
                else
                {
                    distort = true;
                }
            }
            else
            {
                distort = false;
            }
        }

        public void Render()
        {
            // Always draws the mesh as quads.
            Render(BeginMode.Quads);
        }

        public override void Render(BeginMode mode = BeginMode.Quads)
        {
            // Nothing is drawn before cue 3 has been seen.
            if (!start)
                return;

            // When distorting, the tunnel goes into the offscreen framebuffer first. It reaches
            // the screen only through the distortion pass below.
            if (distort)
                fbo.RenderToFrameBuffer();

            tex.Bind();

            GLError.Query("tunnel 1");


            // The current wrap mode is pushed so PopTexWrapMode can restore it at the end. The
            // Repeat parameters are set only when the pushed mode differs from Repeat.
            if (StoreState.PushTexWrapMode() != TextureWrapMode.Repeat)
            {
                GLError.Query("tunnel x");
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)TextureWrapMode.Repeat);
                GLError.Query("tunnel y");
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)TextureWrapMode.Repeat);
            }
            GLError.Query("tunnel 2");

            // With a Linear minification filter, GL does not sample the generated mipmaps.
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Linear);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);

            GL.PushMatrix();


            GLError.Query("tunnel 3");
            GL.Translate(0f, 0f, z_pos);
            GL.Scale(1.5f, 1.5f, 1.5f);

            // The matrices are read back after the translate and scale so the shader gets the
            // tunnel's placement. The distortion pass reuses the same values.
            Matrix4 modelview;
            Matrix4 projection;
            GL.GetFloat(GetPName.ModelviewMatrix, out modelview);
            GL.GetFloat(GetPName.ProjectionMatrix, out projection);


            GLError.Query("tunnel 4");
            shader.Use();

            GLError.Query("tunnel 6");

            shader.SetUniform("modelview", modelview);
            shader.SetUniform("projection", projection);
            shader.SetUniform("time", (int)timer.TimeNow);
            if (tunnelrotate)
                shader.SetUniform("rotate", 1);
            else
                shader.SetUniform("rotate", 0);

            GLError.Query("tunnel 5");

            // render

            base.Render(BeginMode.Quads);

            shader.DontUse();
            tex.Unbind();
            // PopMatrix undoes the translate and scale before the framebuffer pass, and
            // PopTexWrapMode pairs with the push above.
            GL.PopMatrix();
            StoreState.PopTexWrapMode();

            if (distort)
            {
                // render framebuffer
                fbo.RenderToScreen();

                // Output is back on the screen here. The captured color texture is drawn through
                // shader_distort, which also receives the window size.
                shader_distort.Use();
                shader_distort.SetUniform("modelview", modelview);
                shader_distort.SetUniform("projection", projection);
                shader_distort.SetUniform("window_width", SharedData.window_width);
                shader_distort.SetUniform("window_height", SharedData.window_height);

                // color framebuffer texture
                fbo.BindColorTexture();

                // draw shader
                fbo.DrawFramebuffer(shader_distort);
                fbo.UnbindColorTexture();


                shader_distort.DontUse();
            }

            GLError.Query("tunnel 6");
        }
        public void CleanUp()
        {
            // fbo exists only after Load, so CleanUp expects Load to have run first.
            tex.Delete();
            Delete();
            shader.Delete();
            fbo.Delete();
        }
    }
}
