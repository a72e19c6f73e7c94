/*
 * Builds schedules in temporary files and checks what Synch hands out over time, then checks what
 * SynchCapture writes. The first test polls GetScene until the "stop" scene comes up, recording
 * each change of scene and cue. The second runs inside a Shipped folder whose data/ holds a
 * two-point times file, so the capture starts from those points.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Utils;
using Xunit;

/// <summary>
/// The schedule files and the synch capture that writes them.
/// </summary>
public class ScheduleTests
{
    [Fact]
    public void ScenesFollowTheFileOrderEachOnceItsTimeHasPassed()
    {
        string times = Path.GetTempFileName(), scenes = Path.GetTempFileName();
        // A count line, then one point per line: an id, a time and a colon-separated form of it.
        File.WriteAllText(times, "3\n1 0 0:0:0\n2 150 0:0:150\n3 300 0:0:300\n");
        // The expected list leaves out both "#" lines and "9 ninja", which has no matching id in
        // the times file; the last field is the cue, as "nova 3" shows.
        File.WriteAllText(scenes, "# comment\n1 amazon 0\n# 2 egg 0\n9 ninja 0\n2 nova 3\n3 stop 0\n");
        Synch synch = new Synch();
        synch.LoadSynchFiles(times, scenes);
        synch.Start();

        List<string> seen = new List<string>();
        SynchPoint point = null;
        while (point == null || point.SceneName != "stop")
        {
            point = synch.GetScene();
            string name = point.SceneName + " " + point.Cue;
            // GetScene keeps returning the current scene between changes, so only a change is
            // recorded, and at that moment the clock must have reached the point's time.
            if (seen.Count == 0 || seen[seen.Count - 1] != name)
            {
                Assert.True(synch.GetTime() >= point.Time.Time);
                seen.Add(name);
            }
            Thread.Sleep(5);
        }
        Assert.Equal(new[] { "amazon 0", "nova 3", "stop 0" }, seen);

        // A missing file gives an empty schedule, and no scene ends the demo.
        foreach (string[] files in new[] { new[] { times, "missing.synch" }, new[] { "missing.txt", scenes } })
        {
            synch = new Synch();
            synch.LoadSynchFiles(files[0], files[1]);
            Assert.Null(synch.GetScene());
        }
    }

    [Fact]
    public void CapturedPointsContinueTheIdsAndAreWrittenSortedByTime()
    {
        // The shipped times file lists ids 7 and 2, not in time order.
        using (Shipped dir = new Shipped("2\n7 5000 0:5:0\n2 1000 0:1:0\n", ""))
        {
            SynchCapture capture = new SynchCapture(true);
            capture.Init();
            capture.Start();
            capture.AddSynchPoint();
            Thread.Sleep(20);
            capture.AddSynchPoint();
            capture.DumpToFile("dump.txt");

            string[] lines = File.ReadAllLines("dump.txt");
            Assert.Equal("4", lines[0]);
            long[] written = lines.Skip(1).Select(l => long.Parse(l.Split(' ')[1])).ToArray();
            Assert.Equal(written.OrderBy(t => t), written);
            Dictionary<int, SynchTime> read = Synch.LoadTimeFile("dump.txt");
            // The captured ids continue from the highest loaded id, 7, giving 8 and 9.
            Assert.Equal(new[] { 2, 7, 8, 9 }, read.Keys.OrderBy(k => k));
            // The 20 ms sleep between the two captures puts point 9 later.
            Assert.True(read[9].Time > read[8].Time);
            Assert.Equal(5000, read[7].Time);
        }
    }
}
