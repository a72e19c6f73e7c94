/*
 * Renders SubtitleDude, Greetings and Credits into the shared GL context and judges them by the
 * pixels read back. The constructor begins the context, enters the shipped src/ folder so relative
 * img/ paths resolve, and builds a font texture from a generated bitmap. Draw clears, renders and
 * returns the frame. Lit and LitRows are then read for that same frame. Dispose restores the
 * working directory.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Effects;
using TexLib;
using Utils;
using Xunit;

/// <summary>
/// SubtitleDude, Greetings and Credits, built as Program.cs builds them, with a font of the
/// tests' own: every glyph cell a colour of its own, the space cell empty.
/// </summary>
[Collection("GL")]
public class TextTests : IDisposable
{
    private GLContext gl;
    private Shipped dir;
    private TextureFont font;

    public TextTests(GLContext gl)
    {
        this.gl = gl;
        gl.Begin();
        dir = new Shipped();
        string file = Path.GetTempFileName();
        using (Bitmap bitmap = new Bitmap(256, 256))
        {
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                // Code c fills the 16-pixel cell at column c % 16 and row c / 16; 65 lands at (16,
                // 64) with red 101 and green 27. Every painted cell has blue 255, and codes below
                // 33, the space among them, stay transparent.
                for (int code = 33; code < 256; code++)
                {
                    using (Brush brush = new SolidBrush(System.Drawing.Color.FromArgb(255, code * 37 % 256, code * 91 % 256, 255)))
                        g.FillRectangle(brush, code % 16 * 16, code / 16 * 16, 16, 16);
                }
            }
            bitmap.Save(file, System.Drawing.Imaging.ImageFormat.Png);
        }
        font = new TextureFont(TexUtil.CreateTextureFromFile(file));
    }

    public void Dispose()
    {
        dir.Dispose();
    }

    private byte[] Draw(Action render)
    {
        gl.Clear();
        render();
        return gl.Pixels();
    }

    [Fact]
    public void SubtitleFollowsSceneAndCueAndIsKeptWhereThereIsNoLine()
    {
        SubtitleDude subs = new SubtitleDude(47, 1024, 1024, font);
        // With no Update yet, the frame is all zero bytes.
        Assert.Equal(0, Draw(subs.Render).Count(b => b != 0));

        subs.Update("amazon", 0, 0);
        byte[] amazon = Draw(subs.Render);
        Assert.NotEqual(0, gl.Lit());
        // The subtitle's lit rows must end within a quarter of Size.
        Assert.True(gl.LitRows().Item2 < GLContext.Size / 4);

        subs.Update("ninja", 0, 100);
        // "ninja" with cue 0 leaves the frame identical, so the previous subtitle stays.
        Assert.True(amazon.SequenceEqual(Draw(subs.Render)));
        subs.Update("nova", 3, 200);
        Assert.False(amazon.SequenceEqual(Draw(subs.Render)));
    }

    [Fact]
    public void GreetingChangesWithTheCueAndGlowsOnTheBeat()
    {
        ActorTimer.Bpm = 144;
        GLContext.AddShader("blink_screen", SharedData.blink_screen_frag, SharedData.blink_screen_vert);
        // A see-through sprite keeps the random sparks out of the picture.
        Texture clear = new Texture(new byte[1, 1, 4]);
        clear.Unbind();
        Greetings greetings = new Greetings("greetings", clear, font, 512, 512);
        greetings.Load();

        greetings.Update(0, 0);
        byte[] first = Draw(greetings.Render);
        int lit = gl.Lit();
        Assert.True(lit > 100);
        greetings.Update(1, 1000);
        Assert.False(first.SequenceEqual(Draw(greetings.Render)));
        greetings.Update(0, 1832);
        // Going back to cue 0 at 1832 must reproduce the frame drawn at time 0.
        Assert.True(first.SequenceEqual(Draw(greetings.Render)));

        greetings.Update(0, 2288);
        Draw(greetings.Render);
        // At 2288 the glow must more than double the lit count.
        Assert.True(gl.Lit() > lit * 2);
    }

    [Fact]
    public void CreditsScrollUpBesideThePicture()
    {
        Credits credits = new Credits("credits", font, new Texture("img/zombie.png"));
        ExplodingImage logo = new ExplodingImage(0, 300, 94, -2.7f, 2.0f, 0.012f, new Texture("img/jaggu.png"), 3.5f);
        logo.ZPos = -5;
        logo.Load("img/taldevex_logo_small.png");
        credits.AddActor(logo);

        credits.Update(0, 0);
        credits.Update(0, 2000);
        byte[] early = Draw(credits.Render);
        credits.Update(0, 3000);
        byte[] later = Draw(credits.Render);
        // Between 2000 and 3000 the top credit row must move more than ten rows; TopTextRow counts
        // a larger index as higher.
        Assert.True(TopTextRow(later) > TopTextRow(early) + 10);
    }

    /// <summary>
    /// The highest lit row in the right half of the lower part of the frame, where the credit
    /// lines are and the picture and the logo are not.
    /// </summary>
    private static int TopTextRow(byte[] pixels)
    {
        int top = -1;
        // Rows below two thirds of Size and columns from eight past the middle; the last match
        // wins, so the largest lit row is returned, or -1 if none, testing the third byte of each
        // pixel.
        for (int row = 0; row < GLContext.Size * 2 / 3; row++)
            for (int col = GLContext.Size / 2 + 8; col < GLContext.Size; col++)
                if (pixels[(row * GLContext.Size + col) * 4 + 2] > 100)
                    top = row;
        return top;
    }
}
