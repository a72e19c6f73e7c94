using OpenTK.Graphics.OpenGL;
using TexLib;
using Utils;

/// <summary>
/// The credits: lines that scroll upwards with the scene's time beside a picture, under the
/// scene's actors. Program never loads this scene, so the constructor makes all it needs.
/// </summary>
public class Credits : Scene
{
    private static string[] lines = { "CREDITS", "CODE  THE HAMSTER CREW", "MUSIC  ELNOTIA", "ENGINE  OPENTK", "THANKS FOR WATCHING" };

    private TextureFont font;
    private Texture picture;
    private ActorTimer timer;

    public Credits(string name, TextureFont font, Texture picture)
        : base(name)
    {
        this.font = font;
        this.picture = picture;
        timer = new ActorTimer();
    }

    public override void Update(int cue, long time)
    {
        base.Update(cue, time);
        timer.Update(Name, cue, time);
    }

    public override void Render()
    {
        if (!StoreState.PushBlend())
            GL.Enable(EnableCap.Blend);
        StoreState.PushBlendingFactor();
        GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
        GL.Color4(1.0f, 1.0f, 1.0f, 1.0f);

        picture.Bind();
        GL.Begin(PrimitiveType.Quads);
        GL.TexCoord2(0.0f, 1.0f); GL.Vertex3(-3.0f, -2.0f, -6.0f);
        GL.TexCoord2(1.0f, 1.0f); GL.Vertex3(-0.5f, -2.0f, -6.0f);
        GL.TexCoord2(1.0f, 0.0f); GL.Vertex3(-0.5f, 0.5f, -6.0f);
        GL.TexCoord2(0.0f, 0.0f); GL.Vertex3(-3.0f, 0.5f, -6.0f);
        GL.End();
        picture.Unbind();

        // The lines rise half a unit a second, starting below the bottom of the screen.
        for (int i = 0; i < lines.Length; i++)
        {
            GL.PushMatrix();
            GL.Translate(0.0f, -3.0f + timer.TimeNow * 0.0005f - i * 0.5f, -6.0f);
            GL.Scale(0.2f, 0.3f, 1.0f);
            font.WriteString(lines[i]);
            GL.PopMatrix();
        }

        StoreState.PopBlendingFactor();
        StoreState.PopBlend();

        base.Render();
    }
}
