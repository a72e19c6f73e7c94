// Stand-in for the BASS audio library and its .NET wrapper, which no package registry serves and
// whose sound device this machine lacks. It keeps track of streams and says what it would play;
// it makes no sound. Registration checks no key and registers nothing.
using System;
using System.Collections.Generic;
using System.IO;

namespace Un4seen.Bass
{
    public enum BASSInit
    {
        BASS_DEFAULT = 0
    }

    public enum BASSFlag
    {
        BASS_DEFAULT = 0
    }

    public static class BassNet
    {
        public static void Registration(string email, string key)
        {
        }
    }

    public static class Bass
    {
        private static bool initialized = false;
        private static bool started = false;
        private static int next_handle = 1;
        private static Dictionary<int, string> streams = new Dictionary<int, string>();

        public static bool BASS_Init(int device, int freq, BASSInit flags, IntPtr win)
        {
            initialized = true;
            return true;
        }

        /// <summary>
        /// Gives a new handle for a file that exists, and 0 for one that does not.
        /// </summary>
        public static int BASS_StreamCreateFile(string file, long offset, long length, BASSFlag flags)
        {
            if (!File.Exists(file))
                return 0;
            lock (streams)
            {
                streams.Add(next_handle, file);
                return next_handle++;
            }
        }

        public static bool BASS_Start()
        {
            started = initialized;
            return started;
        }

        /// <summary>
        /// Succeeds only for a live stream after Init and Start, and names the file it would play.
        /// </summary>
        public static bool BASS_ChannelPlay(int handle, bool restart)
        {
            string file;
            lock (streams)
            {
                if (!initialized || !started || !streams.TryGetValue(handle, out file))
                    return false;
            }
            Console.WriteLine("BASS stand-in: playing " + file);
            return true;
        }

        public static bool BASS_StreamFree(int handle)
        {
            lock (streams)
            {
                return streams.Remove(handle);
            }
        }
    }
}
