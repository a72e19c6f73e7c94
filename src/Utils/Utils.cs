/*
 * Measures frame rate, saves and restores selected fixed-function OpenGL states, keeps a static
 * registry of named textures, vertex buffers, fonts and shader programs, holds GLSL source for
 * post-processing, isosurface and tunnel effects, and clamps point sizes. Fps counts frames
 * reported through FrameRendered and turns them into a rate whenever CalculateFps finds more than
 * a second has passed on its stopwatch. StoreState keeps one saved value per state in static
 * fields, so each Push must be matched by its Pop before that state is pushed again. SharedData's
 * dictionaries exist only after Init, and its shader strings are source text that nothing here
 * compiles.
 */
using System.Collections.Generic; 
using System.Diagnostics; 
using OpenTK; 
using OpenTK.Graphics; 
using OpenTK.Graphics.OpenGL; 

namespace Utils
{
		/// <summary>
		/// Counts frames between measurement points and reports the averaged rate over a window of
		/// just over one second.
		/// </summary>
		public class Fps
		{
			private Stopwatch stopwatch;
			private int fpscount = 0; 
			/// <summary>
			/// Stopwatch time in milliseconds at which the current counting window began; starts at
			/// zero, matching the stopwatch's own start.
			/// </summary>
			private long timelast = 0; 
			/// <summary>
			/// Rate from the most recent completed window; stays 0 until the first window closes.
			/// </summary>
			private int lastfps=0; 
			public Fps()
			{
			
				stopwatch = new Stopwatch();		
			
			}
					
			/// <summary>
			/// Must be called before CalculateFps is useful, because an unstarted stopwatch reports
			/// 0 elapsed and no window would ever close.
			/// </summary>
			public void Start()
			{
				stopwatch.Start(); 
			}
			
			/// <summary>
			/// Call once per presented frame; the count is only reset when CalculateFps closes a
			/// window.
			/// </summary>
			public void FrameRendered()
			{
				fpscount++;
			}
			/// <summary>
			/// Returns the cached rate without touching the stopwatch or the counter.
			/// </summary>
			public int GetFps() {
				return lastfps; 
			}
			/// <summary>
			/// Closes a window only when more than 1000 ms have elapsed, so the divisor is always
			/// above one second and never zero; calls inside the window return the cached value.
			/// </summary>
			public int CalculateFps()
			{
				// get elapsed time.				
				long timenow = stopwatch.ElapsedMilliseconds; 
				if(timenow - timelast > 1000) {
					
					int fps;	
					// Frames divided by elapsed seconds, truncated toward zero: 120 frames over
					// 1500 ms gives 120/1.5 = 80; 61 frames over 1010 ms gives 60.39, stored as
					// 60.
					fps = (int)(fpscount/((float)(timenow - timelast)/1000.0f)); 
					
					// The counter reset, cache update and new window start belong together;
					// without moving timelast the next call would divide an empty count by a
					// growing interval.
					fpscount = 0; 
					lastfps = fps; 
					timelast = timenow; 
					return fps; 
				} else {
					// otherwise, return the last value. 
					
					return lastfps; 
				}
			}
		}
		
		
    /// <summary>
    /// Saves one OpenGL state at a time into static fields and reapplies it later; every member is
    /// static, so all instances and callers share a single slot per state and pushes cannot nest.
    /// </summary>
    public class StoreState
    {
        public StoreState() { }

        /// <summary>
        /// Saved flags read by the matching Pop methods; until a Push runs, Pop applies these
        /// initial values.
        /// </summary>
        private static bool blend_on = false;
        private static bool depth_on = false;
        private static bool cullface_on = false;
        private static bool lighting_on = false;
        private static bool depthmask_on = false;

        /// <summary>
        /// Saved texture and blend settings; texcoordreplacemode and blenddest start at 0, which a
        /// Pop issued before any Push would send to OpenGL as is.
        /// </summary>
        private static OpenTK.Graphics.OpenGL.All texenvmode = All.Modulate;
        private static OpenTK.Graphics.OpenGL.All texcoordreplacemode = 0;
        private static TextureWrapMode texwrapmode = TextureWrapMode.ClampToEdge;

        private static BlendingFactorSrc blendsrc = BlendingFactorSrc.One;
        private static BlendingFactorDest blenddest = 0;

		
        /// <summary>
        /// Reads the current source and destination blend factors into the static slots for
        /// PopBlendingFactor.
        /// </summary>
        public static void PushBlendingFactor()
        {
            int[] bsrc = new int[1];
            int[] bdest = new int[1];
            GL.GetInteger(GetPName.BlendSrc, bsrc);
            blendsrc = (BlendingFactorSrc)(bsrc[0]);

            GL.GetInteger(GetPName.BlendDst, bdest);
            blenddest = (BlendingFactorDest)bdest[0];

        }
        /// <summary>
        /// Reapplies both saved factors with one BlendFunc call.
        /// </summary>
        public static void PopBlendingFactor()
        {
            GL.BlendFunc(blendsrc, blenddest);
        }

        /// <summary>
        /// Stores whether depth writes are enabled and returns it so the caller can see the saved
        /// value.
        /// </summary>
        public static bool PushDepthMask()
        {
            GL.GetBoolean(GetPName.DepthWritemask, out depthmask_on);
            return depthmask_on;
        }

        /// <summary>
        /// Restores depth writes to the value stored by PushDepthMask.
        /// </summary>
        public static bool PopDepthMask()
        {
            GL.DepthMask(depthmask_on);
            return depthmask_on;
        }

        /// <summary>
        /// Reads the point-sprite coordinate-replace setting as a float and casts it to the enum,
        /// so the saved value is the numeric setting OpenGL reported.
        /// </summary>
        public static OpenTK.Graphics.OpenGL.All PushTexCoordReplaceMode()
        {
            float[] result = new float[1];
            GL.GetTexEnv(TextureEnvTarget.PointSprite, TextureEnvParameter.CoordReplace, result);
            texcoordreplacemode = (All)result[0];
            return texcoordreplacemode;
        }

        public static OpenTK.Graphics.OpenGL.All PopTexCoordReplaceMode()
        {
            // Writes the saved setting back as a float, the same form it was read in.
            GL.TexEnv(TextureEnvTarget.PointSprite, TextureEnvParameter.CoordReplace, (float)texcoordreplacemode);

            return texcoordreplacemode;
        }

        /// <summary>
        /// Reads only the S wrap mode of the texture bound to the 2D target; the value comes back
        /// as a float and is cast to the enum.
        /// </summary>
        public static TextureWrapMode PushTexWrapMode()
        {

            float[] result = new float[1];
            GL.GetTexParameter(TextureTarget.Texture2D, GetTextureParameter.TextureWrapS, result);
            texwrapmode = (TextureWrapMode)result[0];
            return texwrapmode;
        }

        /// <summary>
        /// Applies the saved S mode to both S and T of whichever texture is bound to the 2D target
        /// at the time of the call.
        /// </summary>
        public static TextureWrapMode PopTexWrapMode()
        {

            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)texwrapmode);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)texwrapmode);
            return texwrapmode;
        }

        /// <summary>
        /// Restores the texture environment mode saved by PushTexEnvMode for the active texture
        /// unit.
        /// </summary>
        public static OpenTK.Graphics.OpenGL.All PopTexEnvMode()
        {

            GL.TexEnv(TextureEnvTarget.TextureEnv, TextureEnvParameter.TextureEnvMode, (int)texenvmode);
            return texenvmode;
        }

        /// <summary>
        /// Reads the current texture environment mode as a float and casts it to the enum for later
        /// restore.
        /// </summary>
        public static OpenTK.Graphics.OpenGL.All PushTexEnvMode()
        {
            float[] result = new float[1];
            GL.GetTexEnv(TextureEnvTarget.TextureEnv, TextureEnvParameter.TextureEnvMode, result);
            texenvmode = (OpenTK.Graphics.OpenGL.All)result[0];
            return texenvmode;
        }
        /// <summary>
        /// Lighting, blend, depth test and cull face each follow one pattern: Push records
        /// IsEnabled, Pop calls Enable or Disable to match.
        /// </summary>
        public static bool PushLighting()
        {
            lighting_on = GL.IsEnabled(EnableCap.Lighting);
            return lighting_on;
        }
        public static void PopLighting()
        {
            if (lighting_on)
            {
                GL.Enable(EnableCap.Lighting);
            }
            else
            {
                GL.Disable(EnableCap.Lighting);
            }
        }

        public static bool PushBlend()
        {
            blend_on = GL.IsEnabled(EnableCap.Blend);
            return blend_on;

        }

        /// <summary>
        /// Also returns the restored flag, as PopDepth does; PopLighting and PopCullFace return
        /// nothing.
        /// </summary>
        public static bool PopBlend()
        {
            if (blend_on)
            {
                GL.Enable(EnableCap.Blend);

            }
            else
            {
                GL.Disable(EnableCap.Blend);
            }
            return blend_on;
        }


        public static bool PushDepth()
        {
            depth_on = GL.IsEnabled(EnableCap.DepthTest);
            return depth_on;
        }



        public static bool PopDepth()
        {
            if (depth_on)
            {
                GL.Enable(EnableCap.DepthTest);
            }
            else
            {
                GL.Disable(EnableCap.DepthTest);

            }
            return depth_on;


        }

        public static bool PushCullFace()
        {
            cullface_on = GL.IsEnabled(EnableCap.CullFace);
            return cullface_on;
        }

        public static void PopCullFace()
        {
            if (cullface_on)
                GL.Enable(EnableCap.CullFace);
            else
            {
                GL.Disable(EnableCap.CullFace);
            }
        }
    }


    /// <summary>
    /// Process-wide store for window size, named resources and shader source; everything is static
    /// and shared by all callers.
    /// </summary>
    public class SharedData
    {
        static public int window_width; 
        static public int window_height; 
        /// <summary>
        /// Null until Init runs; every Add and Get method dereferences these dictionaries.
        /// </summary>
        static public Dictionary<string, Texture> SharedTextures;
        static public Dictionary<string, VBO.VertexBufferObject> SharedVBOs;
        static public Dictionary<string, TexLib.TextureFont> SharedFonts;
        static public Dictionary<string, ShaderProgram> SharedShaders; 

        /// <summary>
        /// Replaces all four dictionaries with empty ones, so calling it again discards every
        /// registered entry.
        /// </summary>
        static public void Init() {

            SharedTextures = new Dictionary<string, Texture>();
            SharedVBOs = new Dictionary<string, VBO.VertexBufferObject>();
            SharedFonts = new Dictionary<string, TexLib.TextureFont>();
            SharedShaders = new Dictionary<string, ShaderProgram>(); 

        }

        /// <summary>
        /// Returns null for an unknown name instead of throwing, so callers must check the result.
        /// </summary>
        static public ShaderProgram GetShader(string name) {
            if(SharedShaders.ContainsKey(name)) return SharedShaders[name]; 
            else return null; 
        }
		
		/// <summary>
		/// Dictionary.Add throws ArgumentException when the name is already registered; the same
		/// holds for AddFont, AddTexture and AddVBO.
		/// </summary>
		static public void AddShader(string name, ShaderProgram program) {
		
			SharedShaders.Add(name, program); 
		}
		
		static public void AddFont(string name, TexLib.TextureFont font) {
		
			SharedFonts.Add(name, font); 		
		}
		
		
		static public TexLib.TextureFont GetFont(string name) {
		
			if(SharedFonts.ContainsKey(name)) return SharedFonts[name]; 
			else return null; 
		}
		
		
		
		static public void AddTexture(string name, Texture tex) {
			SharedTextures.Add(name, tex); 
		
		}
		
		static public Texture GetTexture(string name) {
		
			if(SharedTextures.ContainsKey(name)) return SharedTextures[name]; 
			else return null; 
		}
		
		static public void AddVBO(string name, VBO.VertexBufferObject vbo) {
		
			SharedVBOs.Add(name, vbo); 
		}
		
		
		static public VBO.VertexBufferObject GetVBO(string name) {
		
			if(SharedVBOs.ContainsKey(name)) return SharedVBOs[name]; 
			else return null; 
		}
		
		
		
		/// <summary>
		/// Post-process fragment shader: averages the sampled pixel to gray and mixes it 50/50 with
		/// a pseudo-random value computed from the texture coordinate, giving grainy gray output.
		/// </summary>
		public static string distort_whitenoise_frag = 	
		"#version 150\n\n"+
		
		"uniform sampler2D rendered_texture;\n"+
		"in vec2 texcoord; \n"+
		"out vec4 color; \n"+
		"//uniform int window_height; \n"+
		"//uniform int window_width; \n\n\n"+
		
		
		"float rand(vec2 co){\n"+
		"    return fract(sin(dot(co.xy ,vec2(12.9898,78.233))) * 43758.5453);\n"+
		"}\n\n"+

		"void main() {\t \n"+
		"\t\n"+
		"\t\t\n"+
		"\t\t\t\n"+
		"\t\t\t\t\t\n"+
		"\t\tvec4 pixel =  texture2D(rendered_texture, texcoord); \n"+
		"\t\tfloat random = 0; \n"+
		"//\t\tif(pixel.r == 0 && pixel.g == 0) {\n"+
		"\t\trandom = rand(texcoord); \n"+
		"\t\t//} \n"+
		"\t\t//float random = rand(vec2(pixel.r, pixel.g)); \n"+
		"\t\t\n"+
		"\t\tfloat gray = (pixel.r + pixel.g + pixel.b)/3.0f; \n"+
		"\t\tcolor = 0.5f*(vec4(gray, gray, gray, 1.0f) + vec4(random, random, random, 1.0f));   \n"+
		"\t\t\n}\n";  	
						
					
	/// <summary>
	/// Pass-through vertex shader shared in form by the post-process effects: forwards vTexCoord
	/// and projects vPosition with projection times modelview.
	/// </summary>
	public static string distort_whitenoise_vert = 		
		"\n\n"+
		
		"#version 150 \n\n"+
		
		"uniform mat4 modelview; \n"+
		"uniform mat4 projection; \n\n"+
		
		"in vec3 vPosition; \n"+
		"in vec2 vTexCoord; \n\n\n"+
		
		
		"out vec2 texcoord; \n"+
		"void main() {\n"+
		
		"\t\n"+
		
		"\t\ttexcoord = vTexCoord; \n"+
		"\t\tmat4 mvp = projection * modelview; \n"+
		"\t\tgl_Position = mvp * vec4(vPosition, 1.0f); \t\n"+
		"\t\t\n"+	
		"\t\t\n"+
		"\t}\n";  
		
		
		
		
		
	
		/// <summary>
		/// Fragment shader that splits the screen into bands two pixels high and shifts alternate
		/// bands left or right by 0.01 in s; with window_height 600 and t = 0.5, h_pos = 300/2 =
		/// 150, even, so the shift is +0.01. Each pixel averages 8 samples stepped by shift/5 along
		/// s and is written as gray.
		/// </summary>
		public static string distort_horizontal_frag = 
		"\n"+
		"#version 150\n\n"+

		"uniform sampler2D rendered_texture;\n"+
		"in vec2 texcoord; \n"+
		"out vec4 color; \n"+
		"uniform int window_height; \n"+
		"uniform int window_width; \n\n\n"+


		"void main() {\n"+
		"\tint line_height = 8; \n\n"+

		"\tfloat step = float(window_height)/50.0f;\n"+
		"\tfloat shift = 0.01f;\n"+
		"\tint h_pos = int(texcoord.t*window_height)/2; \n"+
		"\t  \n"+
		"\tif(h_pos%2==0) {\n"+
		"\t\tshift = 0.01f; \n"+
		"\t} else {\n"+
		"\t\tshift = -0.01f; \n"+
		"\t}\n"+
		"\t\t\n"+
		"\tfloat s = texcoord.s + shift; \n"+
		"\t\t\n"+
		"\t//if(s>=0.05 && s<=0.95) {\n"+
		"\t\tvec4 sum = vec4(0, 0, 0, 0); \n"+
		"\t\t\n"+
		"\t\tfor(int i=0;i<8;i++) {\n"+
		"\t\t\t\n"+
		"\t\t\tsum = sum + texture2D(rendered_texture, vec2(s,texcoord.t) + vec2(i*shift/5.0f, 0));\n"+
		"\t\t}\n"+
		"\t\tsum = sum/8.0f;  \n"+
		"\t\t\n"+
		"\t\tfloat gray = (sum.r + sum.g + sum.b)/3.0f; \n"+
		"\t\tcolor.r = gray; \n"+
		"\t\tcolor.g = gray; \n"+
		"\t\tcolor.b = gray; \t\n"+
		"\t//}\t\n"+
		"\t//else\n"+
		"\t//\tcolor = vec4(0.0f, 0.0f, 0.0f, 1.0f); \n"+
		"\t\t\t\n\n}\n";
	
	
	
	
	 
		
	
		
	
	/// <summary>
	/// Same vertex transform as the white-noise pass, feeding texcoord to the horizontal distortion
	/// shader.
	/// </summary>
	public static string distort_horizontal_vert = 		
		"\t\t\n\n"+
		
		"#version 150 \n\n"+
		
		"uniform mat4 modelview; \n"+
		"uniform mat4 projection; \n\n"+
		
		"in vec3 vPosition; \n"+
		"in vec2 vTexCoord; \n\n\n"+
		
		
		"out vec2 texcoord; \n"+
		"void main() {\n"+
		
		"\t\n"+
		
		"\t\ttexcoord = vTexCoord; \n"+
		"\t\tmat4 mvp = projection * modelview; \n"+
		"\t\tgl_Position = mvp * vec4(vPosition, 1.0f); \t\n\n"+
		"\t}\n\t";	
		
	
	
	
	/// <summary>
	/// Glow fragment shader: sums a 6 by 16 grid of neighbours spaced 0.004 apart, each weighted
	/// 0.25, squares the sum and adds it scaled by a factor that shrinks as the pixel's red channel
	/// rises, then adds the brightness uniform to RGB. With all samples at 1.0, sum is 96 × 0.25 =
	/// 24 per channel, and 24² × 0.012 = 6.9, far above 1.
	/// </summary>
	public static string blink_screen_frag = 
		"\n"+
		"#version 150\n\n"+
		
		"uniform sampler2D rendered_texture;\n"+
		"in vec2 texcoord; \n"+
		"out vec4 color; \n"+
		"//uniform int window_height; \n"+
		"//uniform int window_width; \n"+
		"uniform float brightness; \n\n"+
		
		"void main() {\n\n"+

		"   vec4 sum = vec4(0);\n"+
		"   //vec2 texcoord = vec2(gl_TexCoord[0]);\n"+
		"   int j;\n"+
		"   int i;\n\n"+

		"   for( i= -8 ;i < 8; i++)\n"+
		"   {\n"+
		"        for (j = -3; j < 3; j++)\n"+
		"        {\n"+
		"            sum += texture2D(rendered_texture, texcoord + vec2(j, i)*0.004) * 0.25;\n"+
		"        }\n"+
		"   }\n"+
		"   \n"+
		"   \n"+
		"     vec4 this_texel =  texture2D(rendered_texture, texcoord); \n"+
		"     if(this_texel.r < 0.3)\n"+
		"    {\n"+
		"       color = sum*sum*0.012 + this_texel; \n"+
		"    }\n"+
		"    else\n"+
		"    {\n"+
		"        if (this_texel.r < 0.5)\n"+
		"        {\n"+
		"            color = sum*sum*0.009 + this_texel; \n"+
		"        }\n"+
		"        else\n"+
		"        {\n"+
		"            color = sum*sum*0.0075 + this_texel; \n"+
		"        }\n"+
		"    }\n"+
		"\t\n"+
		"\t\tcolor = color + vec4(brightness, brightness, brightness, 0.0f); \n"+
		"\t\t\n}\n" ;	
	
	
	
	
	/// <summary>
	/// Vertex shader for the glow pass, identical in effect to the other post-process vertex
	/// shaders.
	/// </summary>
	public static string blink_screen_vert = 		
		"\n\n"+
		"\n"+
		
		"#version 150 \n\n"+
		
		"uniform mat4 modelview; \n"+
		"uniform mat4 projection; \n\n"+
		
		"in vec3 vPosition; \n"+
		"in vec2 vTexCoord; \n\n\n"+
		
		
		"out vec2 texcoord; \n"+
		"void main() {\n"+
		
		"\t\n"+
		
		"\t\ttexcoord = vTexCoord; \n"+
		"\t\tmat4 mvp = projection * modelview; \n"+
		"\t\tgl_Position = mvp * vec4(vPosition, 1.0f); \t\n\n"+
		"\t}\n";
		
		
		
		
		
		
	
	/// <summary>
	/// Adds a clamped diffuse term, the dot of the interpolated normal with the normalized light
	/// direction, to each RGB component of incolor; alpha comes straight from incolor.w.
	/// </summary>
	public static string isosurface_frag = 

		"\n\n"+
		"#version 150\n\n\n"+
		"in vec3 normal; \n"+
		"in vec3 lightpos; \n\n"+
		"out vec4 color; \n\n"+
		"uniform vec4 incolor; \n"+
		"//uniform vec3 lightDiffuse; \n\n"+
		"void main() {\n\t\n"+
		"\t// sett opp lys her\n"+
		"\tvec3 n = normalize(normal); \n"+
		"\tfloat diffuse = max(dot(n, lightpos), 0.0); \t\n"+
		"\t\t\t\t\t\n"+
		"\tcolor = vec4(diffuse + incolor.x, diffuse+incolor.y, diffuse+incolor.z, incolor.w);// + vec4(0.2f, 0.2f, 0.2f, 0f); \n"+
		"\t//color = vec4(incolor, 1.0f); \n"+
		"\t\n\t}\n";






		
		
		
		
	
	 /// <summary>
	 /// Builds isosurface pieces from each 4-vertex lines_adjacency primitive: bit k of selectcode
	 /// is set when col[k].w exceeds isovalue, and codes 0 and 15 (all below or all above) emit
	 /// nothing. interp[selectcode] packs four indices into all_edges, one per nibble; each
	 /// all_edges entry holds its start vertex in the low nibble and end vertex in the high nibble.
	 /// Along each chosen edge alpha = (isovalue − fb)/(fa − fb), e.g. fa 1.0, fb 0.0, isovalue
	 /// 0.25 gives alpha 0.25, placing the vertex a quarter of the way from b to a. Normals blend
	 /// col RGB the same way and pass through the inverse transpose of modelview.
	 /// </summary>
	 public static string isosurface_geom  = 
		"\n#version 150\n\n"+

		"layout (lines_adjacency) in; \n"+
		"layout (triangle_strip, max_vertices=4) out; \n\n"+

		"uniform float isovalue; \n"+
		"uniform mat4 modelview; \n"+
		"uniform mat4 projection; \n\n"+

		"uniform vec3 lightPosition; \n"+
		"uniform vec3 lightDiffuse; \n\n"+

		"in vec3 pos[]; \n"+
		"in vec4 col[]; \n\n"+

		"out vec3 normal; \n"+
		"out vec3 lightpos; \n\n\n"+

		"\t// indices of edges used for each interpolation case\n"+
		"\t// e.g. 3425 means use all_edges[3], all_edges[4], all_edges[2], all_edges[5]\n"+
		"\t// which translates into 1-2, 1-3, 2-3, 0-2\n"+
		"const int interp [16] = int[] ( \n"+
		"\t\t\t\t0x0000,   //40 0000\n"+
		"\t\t\t\t0x5520,   //41 0001 x x\n"+
		"\t\t\t\t0x3340,   //42 0010 x x\n"+
		"\t\t\t\t0x2543,   //43 0011 x 2543\n"+
		"\t\t\t\t0x3315,   //44 0100 x x\n"+
		"\t\t\t\t0x3012,   //45 0101 x x\n"+
		"\t\t\t\t0x4015,   //46 0110 x x\n"+
		"\t\t\t\t0x4412,   //47 0111 x x\n"+
		"\t\t\t\t0x4412,   //48 1000 x \n"+
		"\t\t\t\t0x4015,   //49 1001 x\n"+
		"\t\t\t\t0x3012,   //50 1010 x\n"+
		"\t\t\t\t0x3315,   //51 1011 x\n"+
		"\t\t\t\t0x2543,   //52 1100 x 3542\n"+
		"\t\t\t\t0x3340,   //53 1101 x\n"+
		"\t\t\t\t0x5520,   //54 1110 x\n"+
		"\t\t\t\t0x0000    //55 1111\n"+
		"\t\t\t\t);\n\n"+
		"// edge start | edge stop\n"+
		"const int all_edges[6] = int[](\n"+
		"\t\t\t\t0x00|0x10, //0 70\n"+
		"\t\t\t\t0x02|0x30, //1 72\n"+
		"\t\t\t\t0x00|0x30, //2 74\n"+
		"\t\t\t\t0x01|0x20, //3 76\n"+
		"\t\t\t\t0x01|0x30, //4 78\n"+
		"\t\t\t\t0x00|0x20  //5 80\n"+
		"\t\t\t\t); \n\n"+
		"void main() {\n\t\n\t\n"+
		"\tint selectcode = 0; \t\n\t\n\t\n\t\n\n"+

		"\t\t\t\t\n\n"+
		"\t// determine selectcode from vertex.w\n"+
		"\tif(col[0].w > isovalue) selectcode = selectcode | 1; \n"+
		"\tif(col[1].w > isovalue) selectcode = selectcode | 2; \n"+
		"\tif(col[2].w > isovalue) selectcode = selectcode | 4; \n"+
		"\tif(col[3].w > isovalue) selectcode = selectcode | 8; \n\t\n"+
		"\t// use selectcode to find edges\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n"+
		"\tint edge_select = interp[selectcode]; \n\t\n"+
		"\t// skip the zero vertices cases\n"+
		"\tif(selectcode > 0 && selectcode < 15) {\n\n"+
		"\t\tmat4 modelviewprojectionmatrix = projection * modelview;\n"+
		"\t\tmat3 nmat = transpose(inverse(mat3(modelview))); \n"+
		"\t\t\t\n"+
		"\t\t// split edge_select into 4 indices\n"+
		"\t\tint edges[4] = int[]( edge_select&0x000F, edge_select&0x00F0, edge_select&0x0F00, edge_select&0xF000 ); \n\t\t\n\t\n"+
		"\t\tint a, b; \n"+
		"\t\tfloat fa, fb, alpha; \n\t\t\n"+
		"\t\t// for each edge\t\t\t\n"+
		"\t\tfor(int i=0;i<4;i++) {\n\t\t\t\t\t\n"+
		"\t\t\t// edge start\n"+
		"\t\t\t// edges[i]>>(i*4) --> shift the bits of the all_edges-index to the lower position\n"+
		"\t\t\t// to get the valid index\n"+
		"\t\t\t//G then get only the four last bits (edge a) \n"+
		"\t\t\t\n"+
		"\t\t\ta = ( all_edges[edges[i] >> (i*4) ] ) & 0x0F;  \n"+
		"\t\t\t \n"+
		"\t\t\t// edge b is in the bit positions 5-9\n"+
		"\t\t\t// shift the result down to 1-4  \t\t\t\t\n"+
		"\t\t\tb = ( ( all_edges[edges[i] >> (i*4)] ) & 0xF0)>>4;\n\t\t\t\t\t\n"+
		"\t\t\t// value at those two vertices\n"+
		"\t\t\tfa = col[a].w; \n"+
		"\t\t\tfb = col[b].w; \n\n"+
		"\t\t\t\t\t\t\n"+
		"\t\t\tif(fa!=fb) {\n"+
		"\t\t\t\t\talpha = (isovalue - fb)/(fa-fb);    \n"+
		"\t\t\t\t\t}\n"+
		"\t\t\telse    {\n"+
		"\t\t\t\t\talpha = 0.5f; // avoid divide by zero. if the values are the same it doesn't matter which vertex is used\n"+
		"\t\t\t\t\t}\n"+
		"\t\t\t\t\t\n"+
		"\t\t\t// p = alpha*a + (1-alpha)*b\t\t\t\t\t\n"+
		"\t\t\tvec4 position = alpha * vec4(pos[a].x, pos[a].y, pos[a].z, 1.0f) + (1-alpha) * vec4(pos[b].x, pos[b].y, pos[b].z, 1.0f); \t\t\t\t\n"+
					
					
		"\t\t\t\t\t\t\n"+
		"\t\n"+
		"\t\t//\tgl_Position =  modelviewprojectionmatrix * vec4(pos[i].x, pos[i].y, pos[i].z, 1.0f); //position; \n"+
		"\t\t\tgl_Position =  modelviewprojectionmatrix * position; \n"+
		"\t\t\t \n"+
		"\t\t\tnormal = alpha * vec3(col[a]) + (1-alpha) * vec3(col[b]); \n"+
		"\t\t\t\n"+
		"\t\t\tnormal = normalize(nmat * normal); \n"+
		"\t\t\tlightpos = normalize(lightPosition); \n"+
		"\t\t\t\n"+
		"\t\t\tEmitVertex(); \n"+
		"\t\t\n"+
		"\t\t}\t\n"+
		"\t\tEndPrimitive(); \n"+
		"\t}\n"+
		"}\n\n";
	

  
  	/// <summary>
  	/// Forwards position and colour untouched; the geometry shader reads colour w as the scalar
  	/// field value and RGB as the normal.
  	/// </summary>
  	public static string isosurface_vert ="\n\n"+
		"#version 150\n\n"+

		"in vec3 vPosition;  \n"+
		"in vec4 vColor; \n\n"+

		"out vec3 pos; \n"+
		"out vec4 col; \n\n"+

		"void main() {\n"+
		"\tpos = vPosition; \n"+
		"\tcol = vColor; \n"+
		"}\n\n";
		
			
	
	
	
	
	/// <summary>
	/// Tunnel vertex shader: when rotate is 1, vertices with z below −15 are moved on a circle of
	/// radius 6 around x = −1, one radian per 1500 time units. Texture coordinates scroll by
	/// time/1500 on both axes, and vertices with z below −5 get black instead of white.
	/// </summary>
	public static string tunnel_vert =		
		"\n\n"+
		"#version 150\n\n"+

		"uniform mat4 modelview; \n"+
		"uniform mat4 projection; \n"+
		"uniform int time; \n"+
		"uniform int rotate; \n\n"+

		"in vec3 vPosition; \n"+
		"//in vec3 vColor; \n"+
		"in vec2 vTexCoord; \n"+
		"in vec3 vNormal; \n\n"+
		
		"out vec3 color; \n"+
		"out vec2 texcoord; \n\n"+
		
		"out vec3 normal; \n\n\n"+
		

		"void main() {\n\n"+
	
	"\tmat4 mvp = projection * modelview; \n"+
	"\tvec3 pos = vPosition; \n\t\n"+
	"\t\n"+
	"\tif(pos.z <-15.0f && rotate==1) {\n"+
	"\t\tpos.x += -1+6*cos(float(time)/1500.0f); \n"+
	"\t\tpos.y += 6*sin(float(time)/1500.0f); \n"+
	"\t}\t\n"+
	"\t\n"+
	"\tgl_Position = mvp * vec4(pos, 1.0f); \t\t\t\n"+
	"\t\n"+
	"\ttexcoord = vTexCoord +float(time)/1500.0f; \n"+
	"\tcolor = vec3(1.0f, 1.0f, 1.0f); \n"+
	"\tif(pos.z < -5.0f) {\n"+
	"\t\tcolor = vec3(0.0f, 0.0f, 0.0f); \n"+
	"\t\n\t\n"+
	"\t}\n\n"+
	"\tnormal = vNormal; \n"+
	"\t\t\n"+
	"\t\n"+
	
	
	"}\t\n";
		
	/// <summary>
	/// Multiplies the texture colour by the vertex colour, so the far part of the tunnel fades to
	/// black, and adds the normal scaled by 0.01 as a slight tint.
	/// </summary>
	public static string tunnel_frag = 

		"\n#version 150\n\n"+
		"in vec3 color; \n"+
		"in vec3 normal; \n"+
		"in vec2 texcoord; \n"+
		"uniform int time; \n"+
		"uniform sampler2D texture; \n\n"+
		
		"out vec4 col; \n"+
		"void main() {\n\t"+
		"\n\tvec4 texcol = texture2D(texture, texcoord); \n"+
		"//\tfloat dec = time - time; \n"+
		"\tif(texcol[2] > 0.97f) {\n"+
		"\t\t//texcol += vec4(0.15f, 0.15f, 0.15f, 0.0f); \n"+
		"\t\tvec4 sum; \n"+
		"\t\tsum+=texture2D(texture, texcoord-vec2(-0.04f, -0.04f)); \n"+
		"\t\tsum+=texture2D(texture, texcoord-vec2(0.04f, -0.04f)); \n"+
		"\t\tsum+=texture2D(texture, texcoord-vec2(-0.04f, 0.04f)); \n"+
		"\t\tsum+=texture2D(texture, texcoord-vec2(0.04f, 0.04f)); \n"+
		"\t\tsum/=4.0f; \n"+
		"//\t\ttexcol+=cos(dec)*sum; \n"+
		"\t}\n"+
		"\tcol = texcol * vec4(color, 1.0f) + 0.01*vec4(normal, 1.0f);\n\n"+
		"\t\n}\t\n";
	
			
	}
	/// <summary>
	/// OpenGL helpers that query driver limits.
	/// </summary>
	public class GLFunctions
	{
	
	
	
	
		/// <summary>
		/// Clamps only from above, to the driver's reported maximum point size; values below the
		/// minimum, zero or negative pass through unchanged.
		/// </summary>
		public static float ValidPointSize(float point_size)
		{
			float pointSizeMax = 0; 
			GL.GetFloat(GetPName.PointSizeMax, out pointSizeMax); 
			if(point_size > pointSizeMax) point_size = pointSizeMax; 
			return point_size; 
			
		}
	
	}
	
}
