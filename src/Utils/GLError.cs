using OpenTK.Graphics.OpenGL;

namespace Utils {
    public class GLError {
        public static bool Output = true; // Slå av eller på felsökning
    		
        /// <summary>
        /// GetError clears the flag it returns. With Output off, the flag stays set; with it on,
        /// an error is written to the console with msg.
        /// </summary>
        public static void Query(string msg) {
            if(Output) {
                ErrorCode errorcode = GL.GetError();
                if(errorcode != ErrorCode.NoError)
                    System.Console.WriteLine("GL error at " + msg + ": " + errorcode);
            }
        }
    }
}
