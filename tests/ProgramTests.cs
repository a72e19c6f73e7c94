/*
 * Runs the real Game inside the test process. WatchedGame reads Game's private cur_scene field
 * after every update to record each change of scene, and can feed keys to the game through
 * KeyboardDevice's non-public HandleKeyDown. Run captures console output for the whole of Game.Run
 * at 30 updates and 30 frames a second, and restores the console even if Run throws. Each test
 * ships its own time and scene text through Shipped. The last test instead starts the program as a
 * separate mono process, so that it can get an environment of its own.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using OpenTK;
using OpenTK.Input;
using StarterKit;
using Utils;
using Xunit;

/// <summary>
/// The program as a user runs it: Game loads, plays its schedule and answers its keys.
/// </summary>
[Collection("GL")]
public class ProgramTests
{
    /// <summary>
    /// Game as it is, with a hook that sees the scene picked on every update and may press keys.
    /// </summary>
    private class WatchedGame : Game
    {
        public List<string> Scenes = new List<string>();
        public Action<WatchedGame, int> OnUpdate;
        private int updates = 0;

        protected override void OnUpdateFrame(FrameEventArgs e)
        {
            base.OnUpdateFrame(e);
            // The field is read after the base update, so it holds the scene chosen by this
            // update.
            Scene scene = (Scene)typeof(Game).GetField("cur_scene", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this);
            // A name is added only when it differs from the last one, so the list holds each run
            // of one scene once.
            if (scene != null && (Scenes.Count == 0 || Scenes[Scenes.Count - 1] != scene.Name))
                Scenes.Add(scene.Name);
            if (OnUpdate != null)
                OnUpdate(this, ++updates);
        }

        public void Press(Key key)
        {
            KeyboardKeyEventArgs args = new KeyboardKeyEventArgs();
            typeof(KeyboardKeyEventArgs).GetProperty("Key").SetValue(args, key);
            // The game is passed as the sender, so Game's key handlers receive the press as if it
            // had been typed.
            typeof(KeyboardDevice).GetMethod("HandleKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Keyboard, new object[] { this, args });
        }
    }

    private static string Run(WatchedGame game)
    {
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        try
        {
            // Run blocks until the game closes; using then disposes the window.
            using (game)
                game.Run(30.0, 30.0);
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }

    [Fact]
    public void StartsPlaysTheScheduleWithMusicAndEndsAtStop()
    {
        string times = "4\n1 0 0:0:0\n2 800 0:0:800\n3 1600 0:1:600\n4 2400 0:2:400\n";
        string scenes = "1 amazon 0\n2 nosuchscene 0\n3 nova 0\n4 stop 0\n";
        using (new Shipped(times, scenes))
        {
            WatchedGame game = new WatchedGame();
            Stopwatch clock = Stopwatch.StartNew();
            string output = Run(game);

            // Stop is due at 2400 ms, so the run must last at least that long.
            Assert.True(clock.ElapsedMilliseconds > 2400);
            // nosuchscene is missing from the list: only amazon and nova were ever current.
            Assert.Equal(new[] { "amazon", "nova" }, game.Scenes);
            Assert.Contains("BASS stand-in: playing sound/elnotia-hypocritter.mp3", output);
            Assert.DoesNotContain("GL error", output);
        }
    }

    /// <summary>
    /// The window manager (openbox in the test command) carries out a window state some updates
    /// after the key, so each state key waits for its state before the next key.
    /// </summary>
    [Fact]
    public void KeysRecordSynchPointsResizeTheWindowAndExit()
    {
        List<WindowState> states = new List<WindowState>();
        using (Shipped dir = new Shipped("2\n1 0 0:0:0\n5 60000 1:0:0\n", "1 amazon 0\n5 stop 0\n"))
        {
            WatchedGame game = new WatchedGame();
            Key[] keys = { Key.Space, Key.Space, Key.F2, Key.F11, Key.F10, Key.Escape };
            WindowState[] wanted = { WindowState.Maximized, WindowState.Fullscreen };
            int next = 0, waited = 0;
            game.OnUpdate = (g, update) =>
            {
                // After the fourth key, the hook waits for Maximized, records it and presses F10.
                // It then waits for Fullscreen, records it and presses Escape. The 90-update cap,
                // 3 s at 30 updates a second, records whatever state exists at that point, so the
                // assertion fails instead of the test hanging.
                if (next >= 4 && next <= 5 && g.WindowState != wanted[next - 4] && ++waited < 90)
                    return;
                // Escape must end the run before another update, since any further update here
                // would add a third state.
                if (next >= 4)
                    states.Add(g.WindowState);
                waited = 0;
                if (next < keys.Length)
                    g.Press(keys[next++]);
            };
            Stopwatch clock = Stopwatch.StartNew();
            Run(game);

            // Finishing well before 60000 ms shows that Escape ended the run, not the stop point.
            Assert.True(clock.ElapsedMilliseconds < 60000);
            Assert.Equal(wanted, states.ToArray());
            Dictionary<int, SynchTime> dump = Synch.LoadTimeFile(Path.Combine(dir.Dir, "synchtime_dump.txt"));
            // Besides ids 1 and 5 from the shipped file, the dump must hold exactly 6 and 7.
            // SortedSet makes the comparison ignore order.
            Assert.Equal(new[] { 1, 5, 6, 7 }, new SortedSet<int>(dump.Keys));
        }
    }

    [Fact]
    public void BelowGL32ItPrintsItsMessageAndExits()
    {
        using (Shipped dir = new Shipped("2\n1 0 0:0:0\n2 60000 1:0:0\n", "1 amazon 0\n2 stop 0\n"))
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + typeof(Game).Assembly.Location + "\"");
            start.WorkingDirectory = dir.Dir;
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            // Mesa then reports OpenGL 3.1 to the child process, which is below the 3.2 the
            // program requires.
            start.EnvironmentVariables["MESA_GL_VERSION_OVERRIDE"] = "3.1";
            using (Process program = Process.Start(start))
            {
                // Standard output is read to the end before waiting, so a full pipe cannot stall
                // the child. The wait then allows 30 s for it to exit.
                string output = program.StandardOutput.ReadToEnd();
                Assert.True(program.WaitForExit(30000));
                Assert.Contains("This thing uses opengl version >= 3.2.", output);
            }
        }
    }
}
