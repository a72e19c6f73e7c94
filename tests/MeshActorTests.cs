/*
 * Each test takes the shared GL context, resets the frame with Begin, and registers the giraff
 * texture and small mesh in SharedData under the names that Swarm and the egg scene are given.
 * DrawAt moves one actor to a chosen time, then clears, renders and reads back the frame. Tests
 * compare frames taken at two times to show movement, and use GLContext's Lit and LitRows counts
 * to check how large the drawing is and where it sits. The Shipped instance lives for the whole
 * test and is disposed afterwards.
 */
using System;
using System.Linq;
using Effects;
using OpenTK.Graphics.OpenGL;
using Utils;
using VBO;
using Xunit;

/// <summary>
/// Amazon, Giraff, Swarm, Ninja and the egg scene, with the shared mesh and texture registered
/// as OnLoad registers them.
/// </summary>
[Collection("GL")]
public class MeshActorTests : IDisposable
{
    private GLContext gl;
    private Shipped dir;

    public MeshActorTests(GLContext gl)
    {
        this.gl = gl;
        gl.Begin();
        dir = new Shipped();
        Texture g_tex = new Texture("img/giraffpels.png");
        // GenerateMipmap acts on the texture bound to Texture2D, so it must run while g_tex is
        // still bound, that is before Unbind.
        GL.GenerateMipmap(GenerateMipmapTarget.Texture2D);
        g_tex.Unbind();
        SharedData.AddTexture("giraff", g_tex);
        VertexBufferObject spruce = new VertexBufferObjectSep("V3N3T2", BufferUsageHint.StaticDraw);
        spruce.LoadFromFile("mesh/giraff_small.obj", true);
        SharedData.AddVBO("giraffsmall", spruce);
    }

    public void Dispose()
    {
        dir.Dispose();
    }

    private byte[] DrawAt(Actor actor, long time)
    {
        // The time is an absolute number of milliseconds, so a test can jump straight to any
        // moment without stepping through the moments between.
        actor.Update("scene", 0, time);
        gl.Clear();
        actor.Render();
        // The frame stays in the buffer after the read, so a following gl.Lit() or gl.LitRows()
        // counts the same frame.
        return gl.Pixels();
    }

    [Fact]
    public void AmazonCopiesMovePastAndComeRoundAgain()
    {
        Amazon amazon = new Amazon(0, 10);
        amazon.Load("");
        byte[] start = DrawAt(amazon, 0);
        int lit = gl.Lit();
        // Without a clearly visible forest, the comparisons that follow would pass on black
        // frames.
        Assert.True(lit > 1000);
        Assert.False(start.SequenceEqual(DrawAt(amazon, 500)));
        // 25 units of forest at 4 units a second: after 6.25 s every copy is back where it began.
        DrawAt(amazon, 6250);
        // A 2% band is used instead of exact equality: with lit at 5000 the count must fall
        // between 4900 and 5100.
        Assert.InRange(gl.Lit(), lit * 0.98, lit * 1.02);
    }

    [Fact]
    public void GiraffStandsLargeInFrontAndTurns()
    {
        Giraff giraff = new Giraff(1);
        giraff.Load("mesh/giraff.obj");
        byte[] start = DrawAt(giraff, 0);
        // More than a tenth of the frame: 256 * 256 / 10 = 6553 pixels.
        Assert.True(gl.Lit() > GLContext.Size * GLContext.Size / 10);
        Assert.False(start.SequenceEqual(DrawAt(giraff, 1000)));
    }

    [Fact]
    public void SwarmCirclesTheCentre()
    {
        Swarm swarm = new Swarm(1, 5, SharedData.GetTexture("giraff"), SharedData.GetVBO("giraffsmall"));
        swarm.Load("");
        // This translation lands on the identity modelview that Begin loaded, so the swarm sits 7
        // units away, between the near plane at 1 and the far plane at 30.
        GL.Translate(0.0f, 0.0f, -7.0f);
        byte[] start = DrawAt(swarm, 0);
        // (128 * 256 + 128) * 4 = 131584 is the red byte of the middle pixel. The swarm circles
        // around this point, so the pixel must stay unlit.
        int centre = (GLContext.Size / 2 * GLContext.Size + GLContext.Size / 2) * 4;
        Assert.True(gl.Lit() > 500);
        Assert.Equal(0, start[centre]);
        Assert.False(start.SequenceEqual(DrawAt(swarm, 700)));
    }

    [Fact]
    public void NinjaIsHigherOnABeatThanOffIt()
    {
        // Bpm is static, so the value stays set for any later test. 60000 / 144 gives about 416 ms
        // per beat.
        ActorTimer.Bpm = 144;
        Ninja ninja = new Ninja(4);
        ninja.Load("img/ninja.png");
        DrawAt(ninja, 0);
        // Rows are counted bottom first, so a higher Item2 means the top of the ninja is higher on
        // screen.
        int off_beat = gl.LitRows().Item2;
        // IsOnBeat is true 18 ms either side of 208 ms past each 416 ms.
        DrawAt(ninja, 416 + 208);
        int on_beat = gl.LitRows().Item2;
        Assert.True(off_beat > 0);
        Assert.True(on_beat > off_beat + 10);
    }

    [Fact]
    public void EggSceneStepsBackSoTheMetaballsShowWhereTheCameraLooks()
    {
        EggScene egg = new EggScene("egg");
        egg.AddActor(new Metaballs(0));
        egg.AddActor(new Swarm(1, 5, SharedData.GetTexture("giraff"), SharedData.GetVBO("giraffsmall")));
        egg.Load();
        egg.Update(0, 0);
        gl.Clear();
        egg.Render();
        byte[] start = gl.Pixels();
        int centre = (GLContext.Size / 2 * GLContext.Size + GLContext.Size / 2) * 4;
        // A red value above 50 at the centre shows that the metaballs are in view after the scene
        // steps back.
        Assert.True(start[centre] > 50);

        egg.Update(0, 2000);
        gl.Clear();
        egg.Render();
        Assert.False(start.SequenceEqual(gl.Pixels()));
    }
}
