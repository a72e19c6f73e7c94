/*
 * Wraps a framebuffer object that renders offscreen into an optional color texture, an optional
 * depth texture and an optional depth renderbuffer, then shows the result as a quad on screen.
 * Init creates and attaches those targets; RenderToFrameBuffer and RenderToScreen have to be
 * called as a pair, since the first pushes the viewport attribute that the second pops. The draw
 * methods swap in an orthographic projection the size of the window, centered on the origin, and
 * restore both matrix stacks afterwards.
 */
using OpenTK.Graphics.OpenGL;
using OpenTK;

namespace Utils
{
    class FBO
    {
        DepthTexture depth_tex;
        ColorTexture color_tex;

        int fbo;
        int rb_depth;
        int rb_color;

        int width;
        int height;

        /// <summary>
        /// Set by Init and read by RenderToFrameBuffer and Delete to know whether rb_depth names a
        /// renderbuffer.
        /// </summary>
        bool use_depth_renderbuffer = false;

        /// <summary>
        /// Only stores the size; no GL object exists until Init runs.
        /// </summary>
        public FBO(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Needs Init with DepthToTexture; otherwise depth_tex is null and this throws a
        /// NullReferenceException.
        /// </summary>
        public int GetDeptTex()
        {
            return depth_tex.Id;
        }
       
        /// <summary>
        /// render_target picks the attachment point for the color texture; the draw buffer passed
        /// to RenderToFrameBuffer has to name the same point for drawing to reach the texture.
        /// </summary>
        public void Init(bool ColorToTexture = true, bool DepthToTexture = false, bool UseDepthRenderbuffer = false, FramebufferAttachment render_target = FramebufferAttachment.ColorAttachment0)
        {

            // out_option counts the requested textures and only gates the creation block below.
            int out_option = 0;

            if (ColorToTexture)
                out_option++;

            if (DepthToTexture)
                out_option++;

            use_depth_renderbuffer = UseDepthRenderbuffer;



            if (out_option > 0)
            {
                if (ColorToTexture)
                {
                    
                    // Both textures take this FBO's width and height, so they match the
                    // renderbuffer and the viewport set when rendering.
                    color_tex = new ColorTexture(width, height);
                }

                if (DepthToTexture)
                {
                    depth_tex = new DepthTexture(width, height, PixelInternalFormat.DepthComponent24);
                }
            }

            GL.Ext.GenFramebuffers(1, out fbo);
            GL.Ext.BindFramebuffer(FramebufferTarget.FramebufferExt, fbo);

            // When this is combined with DepthToTexture, the later texture attachment replaces
            // this renderbuffer at the depth attachment point.
            if (UseDepthRenderbuffer)
            {
                GL.Ext.GenRenderbuffers(1, out rb_depth);
                GL.Ext.BindRenderbuffer(RenderbufferTarget.Renderbuffer, rb_depth);
                GL.Ext.RenderbufferStorage(RenderbufferTarget.Renderbuffer, RenderbufferStorage.DepthComponent24, width, height);
                GL.Ext.FramebufferRenderbuffer(FramebufferTarget.FramebufferExt, FramebufferAttachment.DepthAttachment, RenderbufferTarget.Renderbuffer, rb_depth);
            }


            if (ColorToTexture)
                GL.Ext.FramebufferTexture2D(FramebufferTarget.FramebufferExt, render_target, TextureTarget.Texture2D, color_tex.Id, 0);

            if (DepthToTexture)
                GL.Ext.FramebufferTexture2D(FramebufferTarget.FramebufferExt, FramebufferAttachment.DepthAttachment, TextureTarget.Texture2D, depth_tex.Id, 0);

            GLError.Query("init 3");

            // The status is read while this framebuffer is still bound, then it is unbound.
			FramebufferErrorCode status = GL.CheckFramebufferStatus(FramebufferTarget.FramebufferExt);

            GL.Ext.BindFramebuffer(FramebufferTarget.FramebufferExt, 0);

            // An incomplete framebuffer is only reported on the console; nothing is thrown.
            if (status != FramebufferErrorCode.FramebufferComplete)
                System.Console.WriteLine("Framebuffer incomplete: " + status);
        }

        /// <summary>
        /// Frees the framebuffer, its depth renderbuffer and its textures.
        /// </summary>
        public void Delete()
        {
            if (color_tex != null)
                color_tex.Delete();
            if (depth_tex != null)
                depth_tex.Delete();
            if (use_depth_renderbuffer)
                GL.Ext.DeleteRenderbuffers(1, ref rb_depth);
            GL.Ext.DeleteFramebuffers(1, ref fbo);
        }
        
        /// <summary>
        /// Saves the current viewport on the attribute stack before narrowing it to the FBO size;
        /// e.g. a 1024x768 window with a 512x512 FBO draws into 0,0 to 512,512 until RenderToScreen
        /// pops it.
        /// </summary>
        public void RenderToFrameBuffer(bool clear_buffer = true, DrawBufferMode render_target = DrawBufferMode.ColorAttachment0)
        {
            // prepare rendering
            GL.Ext.BindFramebuffer(FramebufferTarget.FramebufferExt, fbo);

            if (use_depth_renderbuffer)
                GL.BindRenderbuffer(RenderbufferTarget.Renderbuffer, rb_depth);

            GL.PushAttrib(AttribMask.ViewportBit);
            GL.Viewport(0, 0, width, height);

            // render_target has to name an attachment Init attached; both default to
            // ColorAttachment0.
            GL.DrawBuffer(render_target);

            if (clear_buffer)
                GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
        }


        
        /// <summary>
        /// Binds the default framebuffer and pops the viewport pushed by RenderToFrameBuffer;
        /// calling it without that push unbalances the attribute stack.
        /// </summary>
        public void RenderToScreen(bool clear_buffer = true)
        {
            GL.Ext.BindFramebuffer(FramebufferTarget.FramebufferExt, 0);
            GL.PopAttrib();
            if(clear_buffer)
                GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
        }
        

        // to use texture in shader !
        public void BindColorTexture()
        {
            // Does nothing when Init created no color texture, so it can be called whatever
            // options were chosen.
            if (color_tex != null)
            {
                color_tex.Bind();
            }
        }

        public void BindDepthTexture()
        {
            if (depth_tex != null)
            {
                depth_tex.Bind();
            }
            
        }

        public void UnbindDepthTexture()
        {
            if (depth_tex != null)
            {
                depth_tex.Unbind();
            }
        }

        public void UnbindColorTexture()
        {
            if (color_tex != null)
            {
                color_tex.Unbind();
            }
        }

        /// <summary>
        /// Returns null when the matching option was off in Init.
        /// </summary>
        public Texture GetRenderedColorTexture()
        {
            return color_tex;
        }

        public Texture GetRenderedDepthTexture()
        {
            return depth_tex;
        }

        /// <summary>
        /// Draws a quad the size of the FBO, centered in the window, through the given shader; the
        /// caller binds the texture, and the shader is still in use on return.
        /// </summary>
        public void DrawFramebuffer(ShaderProgram shader)
        {
			int w = SharedData.window_width;
			int h = SharedData.window_height;


            GL.MatrixMode(MatrixMode.Projection);
            GL.PushMatrix();
            GL.LoadIdentity();
            // CreateOrthographic centers the view on the origin, so a window w wide spans -w/2 to
            // w/2; e.g. an 800x600 window and a 400x300 FBO give a quad covering the middle
            // 400x300 pixels.
            Matrix4 ortho_projection = Matrix4.CreateOrthographic(w, h, -1.0f, 1.0f);
            GL.LoadMatrix(ref ortho_projection);

            GL.MatrixMode(MatrixMode.Modelview);
            GL.PushMatrix();
            GL.LoadIdentity();
            GL.Translate(0.375, 0.375, 0);

            // The matrices just loaded are read back so that the shader receives the same
            // transform.
            Matrix4 modelview, projection;
            GL.GetFloat(GetPName.ModelviewMatrix  , out modelview);
            GL.GetFloat(GetPName.ProjectionMatrix , out projection);

            shader.Use();

            shader.SetUniform("modelview", modelview);
            shader.SetUniform("projection", projection);

            GL.Begin(BeginMode.Quads); //quads
            Vector2 texCoord = new Vector2(0.0f, 0.0f);
            // Attribute 3 carries the texture coordinate and has to be set before attribute 0,
            // because writing generic attribute 0 inside Begin/End emits the vertex.
            GL.VertexAttrib2(3, texCoord);
            Vector3 vertex = new Vector3(-width / 2f, -height / 2f, 0);
            GL.VertexAttrib3(0, vertex);

            texCoord = new Vector2(1.0f, 0.0f);
            GL.VertexAttrib2(3, texCoord);
            vertex = new Vector3(width / 2f, -height / 2f, 0.0f);
            GL.VertexAttrib3(0, vertex);

            
            texCoord = new Vector2(1.0f, 1.0f);
            GL.VertexAttrib2(3, texCoord);
            vertex = new Vector3(width / 2f, height / 2f, 0.0f);
            GL.VertexAttrib3(0, vertex);

            texCoord = new Vector2(0.0f, 1.0f);
            GL.VertexAttrib2(3, texCoord);
            vertex = new Vector3(-width / 2f, height / 2f, 0.0f);
            GL.VertexAttrib3(0, vertex);

            
            GL.End(); // quads
            
            GL.MatrixMode(MatrixMode.Projection);
            GL.PopMatrix();
            GL.MatrixMode(MatrixMode.Modelview);
            GL.PopMatrix();
        }

        /// <summary>
        /// Fixed-function variant: binds the color texture itself and stretches it over the whole
        /// window regardless of FBO size; needs Init with ColorToTexture.
        /// </summary>
        public void DrawFramebuffer()
        {
			int w = SharedData.window_width;
			int h = SharedData.window_height;
			GL.MatrixMode(MatrixMode.Projection);
            GL.PushMatrix();
            GL.LoadIdentity();

            Matrix4 ortho_projection = Matrix4.CreateOrthographic(w, h, -1.0f, 1.0f);
            GL.LoadMatrix(ref ortho_projection);

            GL.MatrixMode(MatrixMode.Modelview);
            GL.PushMatrix();
            GL.LoadIdentity();
            GL.Translate(0.375, 0.375, 0);

            color_tex.Bind();


            GLError.Query("after depth tex bind");

            GL.Begin(BeginMode.Quads);
            Vector2 texCoord = new Vector2(0.0f, 0.0f);
            GL.TexCoord2(texCoord);
            // A z of -0.2 lies inside the -1 to 1 range given to the projection, so the quad is
            // not clipped.
            Vector3 vertex = new Vector3(-w / 2f, -h / 2f, -0.2f);
            GL.Vertex3(vertex);

            texCoord = new Vector2(1.0f, 0.0f);
            GL.TexCoord2(texCoord);
            vertex = new Vector3(w / 2f, -h / 2f, -0.2f);
            GL.Vertex3(vertex);

            texCoord = new Vector2(1.0f, 1.0f);
            GL.TexCoord2(texCoord);
            vertex = new Vector3(w / 2f, h / 2f, -0.2f);
            GL.Vertex3(vertex);

            texCoord = new Vector2(0.0f, 1.0f);
            GL.TexCoord2(texCoord);
            vertex = new Vector3(-w / 2f, h / 2f, -0.2f);
            GL.Vertex3(vertex);
            GL.End();

            color_tex.Unbind();

            // Restores both stacks and leaves Modelview as the current matrix mode.
            GL.MatrixMode(MatrixMode.Projection);
            GL.PopMatrix();
            GL.MatrixMode(MatrixMode.Modelview);
            GL.PopMatrix();

        }
        
        /// <summary>
        /// Same as the fixed-function DrawFramebuffer, but shows depth_tex; needs Init with
        /// DepthToTexture.
        /// </summary>
        public void DrawDepthbuffer()
        {
			int w = SharedData.window_width;
			int h = SharedData.window_height;

			GL.MatrixMode(MatrixMode.Projection);
            GL.PushMatrix();
            GL.LoadIdentity();

            Matrix4 ortho_projection = Matrix4.CreateOrthographic(w, h, -1.0f, 1.0f);
            GL.LoadMatrix(ref ortho_projection);

            GL.MatrixMode(MatrixMode.Modelview);
            GL.PushMatrix();
            GL.LoadIdentity();
            GL.Translate(0.375, 0.375, 0);

            depth_tex.Bind();


            GLError.Query("after depth tex bind");

            GL.Begin(BeginMode.Quads);
            Vector2 texCoord = new Vector2(0.0f, 0.0f);
            GL.TexCoord2(texCoord);
            Vector3 vertex = new Vector3(-w/2f, -h/2f, -0.2f);
            GL.Vertex3(vertex);

            texCoord = new Vector2(1.0f, 0.0f);
            GL.TexCoord2(texCoord);
            vertex = new Vector3(w/2f, -h/2f, -0.2f);
            GL.Vertex3(vertex);

            texCoord = new Vector2(1.0f, 1.0f);
            GL.TexCoord2(texCoord);
            vertex = new Vector3(w/2f, h/2f, -0.2f);
            GL.Vertex3(vertex);

            texCoord = new Vector2(0.0f, 1.0f);
            GL.TexCoord2(texCoord);
            vertex = new Vector3(-w/2f, h/2f, -0.2f);
            GL.Vertex3(vertex);
            GL.End();

            depth_tex.Unbind();

            GL.MatrixMode(MatrixMode.Projection);
            GL.PopMatrix();
            GL.MatrixMode(MatrixMode.Modelview);
            GL.PopMatrix();
        }

    }
}
