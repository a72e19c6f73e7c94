/*
 * Runs a fullscreen OpenGL demo. The Game window checks the GL version, loads textures, fonts, a
 * mesh and shaders into SharedData, and builds a name-keyed dictionary of scenes. It then starts
 * the music and the Synch timeline together. Each update asks Synch which scene is due and passes
 * that scene the current cue and time, and each render draws it. When the schedule ends or names
 * the stop scene, every scene and the sound are cleaned up and the window closes. With dosynch
 * set, Space records timing points and F2 writes them to a file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using OpenTK;
using OpenTK.Input;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using VBO;
using Utils;
using Effects;
using TexLib;

namespace StarterKit
{
    /// <summary>
    /// Owns the scene table and the current scene. OnLoad must fill scenes, synch and sound before
    /// the first OnUpdateFrame, because update and CleanUp dereference them directly.
    /// </summary>
    class Game : GameWindow
    {

        /// <summary>
        /// These give an offset and a Y-axis angle that are applied to the whole view each frame,
        /// before the scene renders. All four start at zero.
        /// </summary>
        private float x = 0.0f;
        private float y = 0.0f;
        private float z = 0.0f;
        private float rotAngle = 0.0f;
        /// <summary>
        /// Stays null until the first update finds a scheduled scene, so nothing is drawn before
        /// then. If the schedule names a scene that is not in scenes, it keeps the last scene.
        /// </summary>
        private Scene cur_scene = null; //skene, den som ska renderas
        Metaballs balls = null;
        Synch synch;
        SynchCapture capt;
        /// <summary>
        /// Turns on recording of timing points. capt exists only when this is true, which is why
        /// every use of capt checks it first.
        /// </summary>
        private bool dosynch = true;
        Amazon amazon;
        Giraff giraff;
        Sound sound;
        /// <summary>
        /// Scenes are keyed by their Name, which must be unique because Dictionary.Add throws on a
        /// duplicate key. The schedule refers to scenes by these names.
        /// </summary>
        private Dictionary<string, Scene> scenes;


        public Game()
            : base(1280, 720, GraphicsMode.Default, "Distressed Hamster Engine")
        {
            // Frame sync
            VSync = VSyncMode.On;


            // Width and Height are read here, before the window is made fullscreen below.
            // SharedData keeps the size from that moment, and OnResize does not update it.
            SharedData.window_width = this.Width; // klientens
            SharedData.window_height = this.Height; // var kommer eg ifrån

            WindowState = OpenTK.WindowState.Fullscreen;
        }


        protected override void OnLoad(EventArgs e)
        {

            base.OnLoad(e);

            // OpenGl version

            int temp_counter = 0;

            // The version string is "major.minor[.release][ vendor info]", for example "3.3.0 ..."
            // or "3.1 Mesa 22.3.6", which splits into "3", "1 Mesa 22", "3" and "6", so the minor
            // number is read up to the first space. int.Parse throws if the first token is not a
            // bare number.
            string version = GL.GetString(StringName.Version);
            string[] tokens = version.Split('.');
            bool ver_ok = true;
            int major = int.Parse(tokens[0]);
            // Any major version above 3, or 3.2 and up, passes. For example, 3.1 gives minor 1 and
            // fails.
            if (major < 3) { ver_ok = false; }
            else if (major == 3)
            {
                int minor = int.Parse(tokens[1].Split(' ')[0]);
                if (minor < 2) ver_ok = false;
            }
            if (!ver_ok)
            {
                System.Console.WriteLine("This thing uses opengl version >= 3.2. This is just to fuck with you. But it won't run without it. Sorry. Go treat yourself to a new gfx card or update your driver"); Exit();
            }

            Keyboard.KeyDown += Keyboard_KeyDown;
            // With KeyRepeat on, a held key raises KeyDown again, so holding Space records
            // repeated synch points.
            Keyboard.KeyRepeat = true;

            // Opengl-sniffningar
            GL.ClearColor(0.0f, 0.0f, 0.0f, 0.0f);
            // Depth testing needs the depth buffer cleared every frame, which OnRenderFrame does
            // together with the color buffer.
            GL.Enable(EnableCap.DepthTest);
            GLError.Output = true;

            // testinit
            SharedData.Init();
            // Routes Debug output to the console, next to the GLError messages.
            TextWriterTraceListener tr2 = new TextWriterTraceListener(System.Console.Out);
            Debug.Listeners.Add(tr2);



            // temporary texture loadintg

            Texture g_tex = new Texture("img/giraffpels.png");
            // GenerateMipmap acts on the texture currently bound to the 2D target, so each call
            // sits before that texture's Unbind.
            GL.GenerateMipmap(GenerateMipmapTarget.Texture2D);
            g_tex.Unbind();
            SharedData.AddTexture("giraff", g_tex);

            Texture part_tex = new Texture("img/jaggu.png");
            GL.GenerateMipmap(GenerateMipmapTarget.Texture2D);
            SharedData.AddTexture("particle_sphere", part_tex);
            part_tex.Unbind();

            Texture smokepart_tex = new Texture("img/smoke.png");
            GL.GenerateMipmap(GenerateMipmapTarget.Texture2D);
            SharedData.AddTexture("particle_smoke", smokepart_tex);
            smokepart_tex.Unbind();

            // TeXLib:
            int impact_h = TexUtil.CreateTextureFromFile("img/impact.png");
            // Each font wraps the GL texture handle returned by TexUtil and is stored under a name
            // for later lookup.
            TextureFont impact = new TextureFont(impact_h);
            SharedData.AddFont("impact", impact);

            int verdana_h = TexUtil.CreateTextureFromFile("img/verdana.png");
            TextureFont verdana = new TextureFont(verdana_h);
            SharedData.AddFont("verdana", verdana);

            int net_h = TexUtil.CreateTextureFromFile("img/mailraystuff.png");
            TextureFont net_font = new TextureFont(net_h);
            SharedData.AddFont("mailraystuff", net_font);

            // The layout V3N3T2 parses into a 3-component position, a 3-component normal and a
            // 2-component texture coordinate. That makes 8 floats per vertex, with the texture
            // coordinate at offset 6.
            VertexBufferObject spruce = new VertexBufferObjectSep("V3N3T2", BufferUsageHint.StaticDraw);
            spruce.LoadFromFile("mesh/giraff_small.obj", true);
            SharedData.AddVBO("giraffsmall", spruce);

            ShaderProgram distort_whitenoise = new ShaderProgram();
            distort_whitenoise.LoadFromString(SharedData.distort_whitenoise_frag, ShaderType.FragmentShader);
            distort_whitenoise.LoadFromString(SharedData.distort_whitenoise_vert, ShaderType.VertexShader);
            // These locations match VertexLayout.AttribType, with POSITION at 0 and TEXCOORD at 3.
            // They are set before Link because OpenGL applies attribute location bindings when a
            // program is linked.
            distort_whitenoise.SetAttribLocation("vTexCoord", 3);
            distort_whitenoise.SetAttribLocation("vPosition", 0);
            distort_whitenoise.Link();
            SharedData.AddShader("distort_whitenoise", distort_whitenoise);

            ShaderProgram distort_horizontal = new ShaderProgram();
            distort_horizontal.LoadFromString(SharedData.distort_horizontal_frag, ShaderType.FragmentShader);
            distort_horizontal.LoadFromString(SharedData.distort_horizontal_vert, ShaderType.VertexShader);
            distort_horizontal.SetAttribLocation("vTexCoord", 3);
            distort_horizontal.SetAttribLocation("vPosition", 0);
            distort_horizontal.Link();
            SharedData.AddShader("distort_horizontal", distort_horizontal);

            ShaderProgram blink_screen = new ShaderProgram();
            blink_screen.LoadFromString(SharedData.blink_screen_frag, ShaderType.FragmentShader);
            blink_screen.LoadFromString(SharedData.blink_screen_vert, ShaderType.VertexShader);
            blink_screen.SetAttribLocation("vTexCoord", 3);
            blink_screen.SetAttribLocation("vPosition", 0);
            blink_screen.Link();
            SharedData.AddShader("blink_screen", blink_screen);



            // Scener och effekter
            GLError.Query("-2");

            GLError.Output = true;
            scenes = new Dictionary<string, Scene>();
            // The subtitle actor is added to five of the eight scenes and stars to three, so the
            // same instances appear in several scenes.
            SubtitleDude subs = new SubtitleDude(47, Width, Height, verdana);

            Stars stars = new Stars(666, 1000, part_tex);

            Scene amiga = new Scene("amazon");
            // temp_counter hands out actor numbers in order: Amazon 0, Giraff 1, Tunnel 2,
            // Supernova 3, Ninja 4. It is reset before the egg and credits scenes, so numbers
            // repeat across scenes.
            amazon = new Amazon(temp_counter++, 10);
            amazon.Load("");
            amiga.AddActor(stars);
            amiga.AddActor(subs);
            amiga.AddActor(amazon);
            // The scene's Load runs only after all its actors are added, and the scene is then
            // stored under its Name.
            amiga.Load();
            scenes.Add(amiga.Name, amiga);


            Scene storgiraff = new Scene("storgiraff");
            // GLError.Query labels only mark the console message. They sit around loading steps to
            // show where a GL error was raised.
            GLError.Query("x");
            giraff = new Giraff(temp_counter++);
            giraff.Load("mesh/giraff.obj");
            storgiraff.AddActor(giraff);
            storgiraff.AddActor(subs);
            GLError.Query("-5");
            storgiraff.Load();
            GLError.Query("-6");
            scenes.Add(storgiraff.Name, storgiraff);

            Scene nova = new Scene("nova");
            Tunnel nova_tunnel = new Tunnel(temp_counter++, "img/electric.jpg");
            Supernova novven = new Supernova(temp_counter++, 10000, part_tex);
            nova.AddActor(novven);
            nova.AddActor(stars);
            nova.AddActor(nova_tunnel);
            nova.AddActor(subs);
            nova.Load();
            scenes.Add(nova.Name, nova);

            Greetings gratz = new Greetings("greetings", part_tex, impact, 512, 512);
            gratz.AddActor(stars);
            gratz.AddActor(subs);
            gratz.Load();
            scenes.Add(gratz.Name, gratz);

            Scene ninjaDemo = new Scene("ninja");
            Ninja ninjaHamster = new Ninja(temp_counter++);
            ninjaHamster.Load("img/ninja.png");
            ninjaDemo.AddActor(ninjaHamster);
            ninjaDemo.Load();
            scenes.Add(ninjaDemo.Name, ninjaDemo);

            EggScene eggscene = new EggScene("egg");
            // Reset so the egg scene's actors are numbered Metaballs 0 and Swarm 1.
            temp_counter = 0;
            balls = new Metaballs(temp_counter++);
            // Swarm reuses the giraffe texture and the small giraffe mesh registered above,
            // fetched back from SharedData by name, so those registrations must come first.
            Swarm sw = new Swarm(temp_counter++, 5, SharedData.GetTexture("giraff"), SharedData.GetVBO("giraffsmall"));
            eggscene.AddActor(balls);
            eggscene.AddActor(sw);
            eggscene.AddActor(subs);
            eggscene.Load();
            scenes.Add(eggscene.Name, eggscene);

            temp_counter = 0;
            Texture sh_tex = new Texture("img/zombie.png");
            Credits credits = new Credits("credits", impact, sh_tex);

            ExplodingImage taldevexlogo = new ExplodingImage(temp_counter++, 300, 94, -2.7f, 2.0f, 0.012f, part_tex, 3.5f);

            taldevexlogo.ZPos = -5;
            taldevexlogo.Direction = new Vector3(0.01f, -0.1f, 0.01f);
            taldevexlogo.SpanDirFrom = new Vector3(-0.01f, -0.1f, -0.01f);
            taldevexlogo.SpanDirTo = new Vector3(0.01f, -0.1f, 0.01f);
            taldevexlogo.Load("img/taldevex_logo_small.png");
            credits.AddActor(taldevexlogo);

            scenes.Add(credits.Name, credits);

            // The stop scene has no actors. When the schedule reaches it, OnUpdateFrame cleans up
            // and exits instead of updating it.
            Scene stop = new Scene("stop");
            scenes.Add(stop.Name, stop);

            synch = new Synch();
            synch.LoadSynchFiles("data/synchtime_dump.txt", "data/scenes.synch");

            if (dosynch)
            {
                // Capture starts at load time, so Space presses during playback are recorded as
                // synch points and F2 can write them out.
                capt = new SynchCapture(true);
                capt.Init();
                capt.Start();
            }

            // The native window handle is read by reflection from the runtime type of WindowInfo
            // and then passed to Sound. If that type has no WindowHandle property, GetProperty
            // returns null and the following GetValue call throws.
            object obj = this.WindowInfo;
            var prop = obj.GetType().GetProperty("WindowHandle");
            IntPtr handle = (IntPtr)prop.GetValue(obj, null);
            sound = new Sound(handle);


            sound.Init("sound/elnotia-hypocritter.mp3");

            // At 144 beats per minute a beat lasts 60/144 ≈ 0.417 s.
            ActorTimer.Bpm = 144;
            ActorTimer.MeasureP = 4;
            ActorTimer.MeasureT = 4;

            // Music and timeline start back to back as the last steps of OnLoad, so the schedule's
            // time runs alongside playback from the same point.
            sound.Play();
            synch.Start();

        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            GL.Viewport(0, 0, ClientRectangle.Width, ClientRectangle.Height);

            // The field of view is π/4 (45 degrees), the near plane 1 and the far plane 30. The
            // float cast makes the aspect 1280/720 ≈ 1.78 instead of the integer 1.
            Matrix4 perspective = Matrix4.CreatePerspectiveFieldOfView((float)Math.PI / 4.0f, (float)Width / Height, 1.0f, 30);
            GL.MatrixMode(MatrixMode.Projection);
            GL.LoadMatrix(ref perspective);
            // Leaves the modelview matrix current, which the LoadIdentity, Translate and Rotate
            // calls in OnRenderFrame work on.
            GL.MatrixMode(MatrixMode.Modelview);
        }

        void Keyboard_KeyDown(object sender, KeyboardKeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Space:
                    // capt exists only when dosynch is set, hence the check on both capture keys.
                    if (dosynch) capt.AddSynchPoint();
                    break;
                case Key.F10:
                    WindowState = WindowState.Fullscreen;
                    break;
                case Key.F11:
                    WindowState = WindowState.Maximized;
                    break;
                case Key.F2:
                    if (dosynch) capt.DumpToFile("synchtime_dump.txt");
                    break;
                case Key.F6:
                    // F6 and Escape both clean up every scene and the sound before closing.
                    CleanUp();
                    Exit();
                    break;
                case Key.Escape:
                    CleanUp();
                    Exit();
                    break;
            }

        }




        protected override void OnUpdateFrame(FrameEventArgs e)
        {
            base.OnUpdateFrame(e);

            // This is the schedule entry for the current time. A null entry is handled like the
            // stop scene.
            SynchPoint op = synch.GetScene();


            // Kolla i schedulen att skenen finns och att den ska vara på nu
            if (op != null && !op.SceneName.Equals("stop"))
            {
                // A name missing from scenes is skipped, which leaves cur_scene and what is drawn
                // unchanged.
                if (scenes.ContainsKey(op.SceneName))
                {
                    cur_scene = scenes[op.SceneName];
                    // The scene gets the entry's cue and the schedule's clock.
                    cur_scene.Update(op.Cue, synch.GetTime());
                }
            }

            else
            {
                CleanUp();
                Exit();
            }
        }


        /// Called when it is time to render the next frame. Add your rendering code here.
        protected override void OnRenderFrame(FrameEventArgs e)
        {
            base.OnRenderFrame(e);

            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
            GL.LoadIdentity();
            GLError.Query("-1");


            // x, y, z and rotAngle move the whole view. At their starting zeros the matrix stays
            // the identity.
            GL.Translate(0.0f + x, 0.0f + y, 0.0f + z);
            GL.Rotate(rotAngle, 0.0f, 1.0f, 0.0f);


            // Nothing is drawn until the first update has chosen a scene.
            if (cur_scene != null)
                cur_scene.Render();

            this.SwapBuffers();
        }


        /// <summary>
        /// Called from Escape, F6 and the end of the schedule. Scenes are cleaned before the sound.
        /// </summary>
        public void CleanUp()
        {
            foreach (Scene op in scenes.Values)
            {
                op.CleanUp();
            }
            sound.CleanUp();
        }


        [STAThread]
        static void Main()
        {
            // Run(30.0, 30.0) asks for 30 updates and 30 rendered frames per second, so the
            // schedule is polled about every 33 ms. Leaving the using block disposes the window.
            using (Game example = new Game())
            {
                example.Run(30.0, 30.0);
            }
        }
    }
}
