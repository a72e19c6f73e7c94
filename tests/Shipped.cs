using System;
using System.IO;

/// <summary>
/// The program reads its files relative to the working directory. This finds the shipped src/
/// folder, or makes a working directory of the shipped art with a schedule of the test's own,
/// and makes it current until disposed.
/// </summary>
public class Shipped : IDisposable
{
    private string previous;

    public string Dir { get; private set; }

    public static string Src
    {
        get
        {
            string dir = Path.GetDirectoryName(typeof(Shipped).Assembly.Location);
            while (!Directory.Exists(Path.Combine(dir, "src", "img")))
                dir = Path.GetDirectoryName(dir);
            return Path.Combine(dir, "src");
        }
    }

    /// <summary>
    /// Works in the shipped src/ folder itself.
    /// </summary>
    public Shipped()
    {
        Enter(Src);
    }

    /// <summary>
    /// Works in a new folder that holds the shipped img/, mesh/ and sound/ and these two schedule
    /// files in data/.
    /// </summary>
    public Shipped(string times, string scenes)
    {
        string dir = Path.Combine(Path.GetTempPath(), "demo-" + Guid.NewGuid().ToString("N"));
        foreach (string sub in new[] { "img", "mesh", "sound" })
        {
            Directory.CreateDirectory(Path.Combine(dir, sub));
            foreach (string file in Directory.GetFiles(Path.Combine(Src, sub)))
                File.Copy(file, Path.Combine(dir, sub, Path.GetFileName(file)));
        }
        Directory.CreateDirectory(Path.Combine(dir, "data"));
        File.WriteAllText(Path.Combine(dir, "data", "synchtime_dump.txt"), times);
        File.WriteAllText(Path.Combine(dir, "data", "scenes.synch"), scenes);
        Enter(dir);
    }

    private void Enter(string dir)
    {
        Dir = dir;
        previous = Environment.CurrentDirectory;
        Environment.CurrentDirectory = dir;
    }

    public void Dispose()
    {
        Environment.CurrentDirectory = previous;
    }
}
