using OpenTK;
using OpenTK.Graphics.OpenGL;
using Effects;
using TexLib;
using Utils;

/// <summary>
/// The greetings: one greeting a cue, written into a framebuffer and drawn over the scene's actors
/// through the glowing "blink_screen" shader, which flashes brighter on the beat, with sparks
/// bursting around it.
/// </summary>
public class Greetings : Scene
{
    private static string[] greetings = { "HELLO WORLD", "HI HAMSTERS", "YO GIRAFFES", "THANK YOU" };

    private Texture part_tex;
    private TextureFont font;
    private int width;
    private int height;
    private ActorTimer timer;
    private FBO fbo;
    private ShaderProgram shader;
    private ParticleEngine sparks;
    private string greeting = "";
    private float brightness = 0.0f;

    public Greetings(string name, Texture part_tex, TextureFont font, int width, int height)
        : base(name)
    {
        this.part_tex = part_tex;
        this.font = font;
        this.width = width;
        this.height = height;
        timer = new ActorTimer();
    }

    public override void Load()
    {
        base.Load();

        fbo = new FBO(width, height);
        fbo.Init();
        shader = SharedData.GetShader("blink_screen");

        // All sparks live as long, so they burst out together about once a second.
        sparks = new ParticleEngine(0, 500, part_tex);
        sparks.Location = new Vector3(0.0f, 0.0f, -6.0f);
        sparks.Direction = new Vector3(0.08f, 0.08f, 0.02f);
        sparks.Color = new Vector4(1.0f, 0.8f, 0.4f, 1.0f);
        sparks.Aging = 0.33f;
        sparks.DimFactor = 0.3f;
        sparks.Load(false, true, false, false);
    }

    /// <summary>
    /// Picks the greeting for the cue; the glow jumps up on a beat and falls back between beats.
    /// </summary>
    public override void Update(int cue, long time)
    {
        base.Update(cue, time);
        timer.Update(Name, cue, time);
        sparks.Update(Name, cue, time);
        greeting = greetings[cue % greetings.Length];
        brightness = timer.IsOnBeat() ? 0.3f : brightness * 0.8f;
    }

    public override void Render()
    {
        base.Render();
        sparks.Render();

        fbo.RenderToFrameBuffer();
        SubtitleDude.WriteCentred(font, greeting, width, height, -20.0f, 40.0f);
        fbo.RenderToScreen(false);

        // Added onto what is drawn already, so the black around the text leaves the scene as it is.
        if (StoreState.PushDepth())
            GL.Disable(EnableCap.DepthTest);
        if (!StoreState.PushBlend())
            GL.Enable(EnableCap.Blend);
        StoreState.PushBlendingFactor();
        GL.BlendFunc(BlendingFactorSrc.One, BlendingFactorDest.One);

        shader.Use();
        shader.SetUniform("brightness", brightness);
        fbo.BindColorTexture();
        fbo.DrawFramebuffer(shader);
        fbo.UnbindColorTexture();
        shader.DontUse();

        StoreState.PopBlendingFactor();
        StoreState.PopBlend();
        StoreState.PopDepth();
    }

    public override void CleanUp()
    {
        base.CleanUp();
        sparks.CleanUp();
        fbo.Delete();
    }
}
