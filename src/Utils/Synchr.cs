/*
 * Schedules scenes by time. A time file maps sync-point ids to milliseconds, and a synch file maps
 * ids to a scene name and cue. Synch joins the two into a stack of SynchPoints in synch-file
 * order. After LoadSynchFiles and Start, each GetScene call checks the stopwatch against the next
 * point and advances the current scene once that point's time has passed. SynchTime is ordered by
 * time alone, which SynchCapture uses to sort its dump.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;

namespace Utils{
    public class SynchTime : IComparable<SynchTime>{
        private int sp_num;
		private long time;

		public int SpID{
            set{sp_num = value;}
            get{return sp_num;}
        }

		public long Time{
			set{time = value;}
			get{return time;}
		}

        public SynchTime(int sp_num, long time){
            this.sp_num = sp_num;
            this.time = time;
        }

        /// <summary>
        /// Only the times are compared; ids do not affect the order.
        /// </summary>
        public int CompareTo(SynchTime t) {
			return this.time.CompareTo(t.Time);
        }

        public override string ToString(){
            return sp_num + ", " + time;
        }

	}

    class SynchPoint{

		private SynchTime time;
		private String scenename;
		private int cue;

		public SynchTime Time{
			set{time = value;}
			get{return time;}
		}
		public String SceneName{
			set{scenename = value;}
			get{return scenename;}
		}
		public int Cue{
			set{cue = value;}
			get{return cue;}
		}

		public SynchPoint(SynchTime time, String scenename, int cue){
			this.time = time;
			this.scenename = scenename;
			this.cue = cue;
		}
	}

    class Synch
    {
        Stack<SynchPoint> synchpoints;
        Stopwatch clock;
        SynchPoint current_scene;

        public Synch()
        {
            clock = new Stopwatch();
        }

        public void Start()
        {
            clock.Start();
        }

        /// <summary>
        /// synchpoints is set only by LoadSynchFiles, so call that first. Only the top point is
        /// checked, and its time must be strictly exceeded. If two points have both passed, two
        /// calls are needed to reach the second.
        /// </summary>
        public SynchPoint GetScene()
        {
            if (synchpoints.Count > 0)
            {
                long milliseconds = clock.ElapsedMilliseconds;

                SynchPoint p = synchpoints.Peek();
                if (p != null && milliseconds > p.Time.Time)
                {
                    current_scene = p;
                    synchpoints.Pop();
                }
            }
            return current_scene;
        }

        public long GetTime()
        {
            return clock.ElapsedMilliseconds;
        }

        public static Dictionary<int, SynchTime> LoadTimeFile(String fn)
        {
            String[] lines;
            try
            {
                lines = File.ReadAllLines(fn);
            }
            catch (FileNotFoundException)
            {
                return null;
            }

            Dictionary<int, SynchTime> stimes = new Dictionary<int, SynchTime>();

            for (int i = 1; i < lines.Length; ++i)
            {
                lines[i] = lines[i].Trim();
                if (lines[i] == "")
                    continue;
                String[] items;
                items = lines[i].Split();
                if (items.Length > 1)
                {
                    int id = Convert.ToInt32(items[0].Trim());
                    long time = Convert.ToInt64(items[1].Trim());

                    stimes.Add(id, new SynchTime(id, time));
                }
            }
            return stimes;
        }


        /// <summary>
        /// Lines need at least three fields: id, scene and cue. Lines starting with # are skipped,
        /// and so are ids missing from stimes.
        /// </summary>
        public static Stack<SynchPoint> LoadSynchFile(String fn, Dictionary<int, SynchTime> stimes)
        {
            String[] lines;
            try
            {
                lines = File.ReadAllLines(fn);
            }
            catch (FileNotFoundException)
            {    
                return null;
            }

            Stack<SynchPoint> tags = new Stack<SynchPoint>();
            for (int i = 0; i < lines.Length; ++i)
            {
                lines[i] = lines[i].Trim();
                if (lines[i] == "" || lines[i][0] == '#')
                    continue;
                String[] items;
                items = lines[i].Split();
                if (items.Length > 2)
                {
                    int id = Convert.ToInt32(items[0].Trim());
                    if (!stimes.ContainsKey(id))
                    {
                        continue;
                    }
                    String scene = items[1].Trim();
                    int cue = Convert.ToInt32(items[2].Trim());
                    tags.Push(new SynchPoint(stimes[id],scene, cue));
                }
            }
            // Copying a stack reverses it. Lines A, B, C leave C on top of tags; the copy pushes
            // C, B, A, so A, the first line, ends up on top.
            return new Stack<SynchPoint>(tags);
        }

        public void LoadSynchFiles(String timefile = "data/synchtime_dump.txt", String synchfile = "data/scenes.synch")
        {
            // A missing file reads as an empty one, so the schedule is empty and the demo ends.
            Dictionary<int, SynchTime> stimes = LoadTimeFile(timefile) ?? new Dictionary<int, SynchTime>();
            synchpoints = LoadSynchFile(synchfile, stimes) ?? new Stack<SynchPoint>();
            //pop the top element - it is the current scene
            if (synchpoints.Count > 0)
            {
                // The first line becomes the starting scene whatever its time.
                current_scene = synchpoints.Pop();
            }
        }
    }

}
