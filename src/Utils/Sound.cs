/*
 * Plays one audio file through the BASS library. Init registers the library, opens the default
 * output device at 44100 Hz tied to the given window handle, and creates a stream from the file.
 * Play starts output and plays the stream without restarting it, and CleanUp or the finalizer
 * frees the stream.
 */
using System;
using Un4seen.Bass;

namespace Utils
{
    public class Sound
    {
        int stream;
        IntPtr win_hnd;


        public Sound(IntPtr win_hnd){
            this.win_hnd = win_hnd;
        }


        public void Init(String fn)
        {
            Un4seen.Bass.BassNet.Registration("user@example.com", "REGISTRATION_KEY");
            Un4seen.Bass.Bass.BASS_Init(-1, 44100, Un4seen.Bass.BASSInit.BASS_DEFAULT, win_hnd);

            stream = Un4seen.Bass.Bass.BASS_StreamCreateFile(fn, 0, 0, Un4seen.Bass.BASSFlag.BASS_DEFAULT);
        }

        public void Play()
        {
            Un4seen.Bass.Bass.BASS_Start();
            Un4seen.Bass.Bass.BASS_ChannelPlay(stream, false);
        }

        ~Sound(){
            Un4seen.Bass.Bass.BASS_StreamFree(stream);
        }
        public void CleanUp()
        {
            Un4seen.Bass.Bass.BASS_StreamFree(stream);
        }
    }
}
