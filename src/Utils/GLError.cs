using OpenTK.Graphics.OpenGL;

namespace Utils {
    public class GLError {
        public static bool Output = true; // Slå av eller på felsökning
    		
        /// <summary>
        /// GetError clears the flag it returns. With Output off, the flag stays set.
        /// </summary>
        public static void Query(string msg) {
            if(Output) {
                ErrorCode errorcode = GL.GetError();
            }
        }
    }
}
