/*
 * Records sync timestamps while the program runs and writes them to a text file that
 * Synch.LoadTimeFile reads back. Each AddSynchPoint stores the stopwatch's elapsed milliseconds
 * under the next id. Init must run before Start and AddSynchPoint, because the stopwatch is
 * created there and not in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;

namespace Utils{

    class SynchCapture{
        private Stopwatch stopwatch;
        private Dictionary<int, SynchTime> synchpoints;
        private bool add_to_existing;
        private int next_id=0;

		/// <summary>
		/// When continuing an earlier dump, new ids go on after the largest loaded one. Existing
		/// ids 0, 3 and 7 give next_id 8; a missing or empty file gives 1.
		/// </summary>
		public SynchCapture(bool add_to_existing = true){
            if (add_to_existing)
            {
                synchpoints = Synch.LoadTimeFile("data/synchtime_dump.txt");
                if (synchpoints == null)
                    synchpoints = new Dictionary<int, SynchTime>();
                int max = 0;
                foreach (int key in synchpoints.Keys)
                {
                    if (key > max)
                        max = key;
                }
                next_id = max + 1;
            }
            else
                synchpoints = new Dictionary<int, SynchTime>();
            this.add_to_existing = add_to_existing;
		}

        public void Init()
        {
            stopwatch = new Stopwatch();
        }

        public void Start()
        {
            stopwatch.Start();
        }

        public void AddSynchPoint()
        {
            long milliseconds = stopwatch.ElapsedMilliseconds;
            // The key argument is read first, and next_id++ then yields that same value before
            // incrementing, so the key always equals SpID.
            synchpoints.Add(next_id, new SynchTime(next_id++, milliseconds));
        }



        public void DumpToFile(String fn = "data/synchtime_dump.txt")
        {
            StreamWriter file = null;
            try
            {
                file = new StreamWriter(fn);
            }
            catch (Exception e)
            {
                // The points stay recorded, so the dump can be tried again.
                Console.WriteLine("Could not write " + fn + ": " + e.Message);
                return;
            }
            // Count header line, which LoadTimeFile skips when reading.
            file.WriteLine(synchpoints.Count);
            // Sorting the keys by their SynchTime values uses CompareTo, so lines come out in time
            // order, not id order.
            var sp = synchpoints.Keys.OrderBy(k => synchpoints[k]);
            foreach (int s in sp)
            {
                SynchTime val = synchpoints[s];
                TimeSpan time = TimeSpan.FromMilliseconds(val.Time);
                // These are time components, unpadded. 83456 ms prints as 1:23:456, while
                // 3,700,000 ms prints as 1:40:0 because the hours are not included.
                int minutes = time.Minutes;
                int seconds = time.Seconds;
                int millis = time.Milliseconds;
                file.WriteLine(val.SpID + " " + val.Time + " " + minutes + ":" + seconds + ":" + millis);
            }
            file.Close();
        }
    }
}
