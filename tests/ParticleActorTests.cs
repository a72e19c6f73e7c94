/*
 * Each test shares the GL context and starts with a cleared, reset frame. Draw only clears,
 * renders and reads the frame, so each test calls Update itself with a scene name, a cue and a
 * millisecond time. The nested Engine subclass exposes the particles array, which lets positions
 * be compared without drawing. The checks use lit counts, the spread of lit rows and whole-frame
 * equality.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Effects;
using OpenTK;
using Utils;
using Xunit;

/// <summary>
/// Stars, Supernova and ExplodingImage, built, loaded and updated as Program.cs does.
/// </summary>
[Collection("GL")]
public class ParticleActorTests
{
    private GLContext gl;

    /// <summary>
    /// The subclass exists only to reach the particles array from outside ParticleEngine.
    /// </summary>
    private class Engine : ParticleEngine
    {
        public Engine() : base(0, 500, "") { }
        public VBO.VertexVC[] Particles => particles;
    }

    public ParticleActorTests(GLContext gl)
    {
        this.gl = gl;
        gl.Begin();
    }

    private byte[] Draw(Actor actor)
    {
        gl.Clear();
        actor.Render();
        return gl.Pixels();
    }

    [Fact]
    public void StarsDriftAndComeBackWhenTheirLifeRunsOut()
    {
        using (new Shipped())
        {
            Stars stars = new Stars(666, 1000, new Texture("img/jaggu.png"));
            stars.Load("");
            byte[] first = Draw(stars);
            int lit = gl.Lit();
            Assert.True(lit > 200);

            // The first frame was drawn before any update, so a single update must already change
            // it.
            stars.Update("amazon", 0, 0);
            Assert.False(first.SequenceEqual(Draw(stars)));

            // Without coming back, 600 updates would carry every star past the camera.
            for (int i = 1; i <= 600; i++)
                stars.Update("nova", 0, i * 33);
            Draw(stars);
            // More than half of the first count must still show: if 1600 pixels were lit at first,
            // more than 800 must be lit now.
            Assert.True(gl.Lit() > lit / 2);
        }
    }

    [Fact]
    public void WithTheDefaultSpansEveryParticleLivesAndMoves()
    {
        Engine engine = new Engine();
        engine.Load();
        // The snapshot is taken before the first Update. After two updates 33 ms apart, no
        // particle may still be at its starting position.
        VBO.VertexVC[] start = (VBO.VertexVC[])engine.Particles.Clone();
        engine.Update("egg", 0, 0);
        engine.Update("egg", 0, 33);
        for (int i = 0; i < start.Length; i++)
            Assert.NotEqual(start[i].Position, engine.Particles[i].Position);
    }

    [Fact]
    public void SupernovaBurstsOutFromOnePointAndStartsAgainThere()
    {
        using (new Shipped())
        {
            Supernova nova = new Supernova(3, 10000, new Texture("img/jaggu.png"));
            nova.Load("");
            Draw(nova);
            Tuple<int, int> start = gl.LitRows();
            // A spread of fewer than 20 rows means that all particles start close to one point.
            Assert.True(start.Item2 - start.Item1 < 20);

            for (int i = 0; i < 30; i++)
                nova.Update("nova", 0, i * 33);
            Draw(nova);
            Tuple<int, int> burst = gl.LitRows();
            // After 30 updates, about 1 s at 33 ms each, the spread must be more than three times
            // larger. A start spread of 10 rows needs a burst spread above 30.
            Assert.True(burst.Item2 - burst.Item1 > 3 * (start.Item2 - start.Item1));

            for (int i = 30; i < 300; i++)
                nova.Update("nova", 0, i * 33);
            byte[] late = Draw(nova);
            int centre = (GLContext.Size / 2 * GLContext.Size + GLContext.Size / 2) * 4;
            // After 300 updates in total, a red value above 100 at the middle pixel shows
            // particles starting again at the centre.
            Assert.True(late[centre] > 100);
        }
    }

    [Fact]
    public void LogoHoldsAtCueZeroFliesApartFromCueOneAndHidesTransparentPixels()
    {
        string picture = Path.GetTempFileName();
        // A new Bitmap has fully transparent pixels, so only the left 15 of its 30 columns become
        // opaque white.
        using (Bitmap bitmap = new Bitmap(30, 10))
        {
            for (int x = 0; x < 15; x++)
                for (int y = 0; y < 10; y++)
                    bitmap.SetPixel(x, y, System.Drawing.Color.White);
            bitmap.Save(picture, System.Drawing.Imaging.ImageFormat.Png);
        }
        using (new Shipped())
        {
            ExplodingImage logo = new ExplodingImage(0, 30, 10, -1.5f, 0.5f, 0.1f, new Texture("img/jaggu.png"), 3.5f);
            logo.ZPos = -5;
            logo.Direction = new Vector3(0.01f, -0.1f, 0.01f);
            logo.SpanDirFrom = new Vector3(-0.01f, -0.1f, -0.01f);
            logo.SpanDirTo = new Vector3(0.01f, -0.1f, 0.01f);
            logo.Load(picture);

            byte[] still = Draw(logo);
            int left = 0, right = 0;
            for (int i = 0; i < still.Length; i += 4)
            {
                if (still[i] > 100)
                {
                    // i / 4 % Size is the pixel's column, so this splits the frame at column 128.
                    if (i / 4 % GLContext.Size < GLContext.Size / 2)
                        left++;
                    else
                        right++;
                }
            }
            Assert.True(left > 100);
            // No bright pixel may appear on the right, which is where the transparent half of the
            // picture would land.
            Assert.Equal(0, right);

            for (int i = 0; i < 10; i++)
                logo.Update("credits", 0, i * 33);
            // Updates at cue 0 must leave the frame exactly as it was before them.
            Assert.True(still.SequenceEqual(Draw(logo)));

            // From cue 1 on, the same kind of updates must move the particles.
            for (int i = 10; i < 20; i++)
                logo.Update("credits", 1, i * 33);
            Assert.False(still.SequenceEqual(Draw(logo)));
        }
    }
}
