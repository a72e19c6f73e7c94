/*
 * Wraps a 2D OpenGL texture tied to a chosen texture unit, created from a file, from a byte array,
 * or empty so that subclasses can allocate its storage. Bind and Unbind switch to the texture's
 * own unit first, and Unbind then returns the active unit to Texture0.
 */
using OpenTK.Graphics.OpenGL;
using TexLib;

namespace Utils
{
    /// <summary>
    /// 2 Dimensional texture.
    /// </summary>
    public class Texture
    {
        int width;
        int height;
        int id;
        TextureUnit slot;

        public int Width { get { return width; } }
        public int Height { get { return height; } }
        public int Id { get { return id; } }
        public TextureUnit Slot { get { return slot; } }

        /// <summary>
        /// A static shared by all textures; nothing reads it.
        /// </summary>
        static int next_active_slot = 0;

        // constructor for loading from file
        public Texture(
            string fn = "",
            TextureUnit slot = TextureUnit.Texture0,
            int width = 0,
            int height = 0)
        {
            // width and height are stored as given; neither branch reads them back from GL.
            this.width = width;
            this.height = height;
            this.slot = slot;

            GL.ActiveTexture(this.slot);
            GL.Enable(EnableCap.Texture2D);
            
            // An empty name creates a texture and leaves it bound on slot, which is how
            // ColorTexture and DepthTexture set parameters and allocate storage right after
            // calling this constructor.
            if (fn != "")
            {
                id = TexUtil.CreateTextureFromFile(fn);

            }
            else // creating empty texture
            {
                GL.GenTextures(1, out id);
                Bind();
            }
        }

        // constructor for creation from memory
        public Texture(
            byte[, ,] data, 
            TextureUnit slot = TextureUnit.Texture0)
        {
            this.slot = slot;
            // Data is indexed [row, column, channel] with four bytes per texel for RGBA; e.g.
            // byte[256, 512, 4] makes a 512x256 texture.
            this.width = data.GetLength(1);
            this.height = data.GetLength(0);

            GL.ActiveTexture(this.slot);
            GL.GenTextures(1, out id);
            
            Bind();

            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (float)TextureMagFilter.Linear);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (float)TextureMinFilter.Linear);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (float)TextureWrapMode.ClampToEdge);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (float)TextureWrapMode.Repeat);
            GL.TexImage2D(
                TextureTarget.Texture2D,
                0,
                PixelInternalFormat.Rgba,
                data.GetLength(1),
                data.GetLength(0),
                0,
                PixelFormat.Rgba,
                PixelType.UnsignedByte,
                data);
        }

        public void Bind()
        {
            GL.ActiveTexture(slot);
            GL.BindTexture(TextureTarget.Texture2D, id);
        }

        public void Unbind()
        {
            GL.ActiveTexture(slot);
            GL.BindTexture(TextureTarget.Texture2D, 0);
            // Resetting to Texture0 means later texture calls that depend on the active unit go to
            // unit 0, whatever slot this texture uses.
            GL.ActiveTexture(TextureUnit.Texture0);
        }

        public void Delete()
        {
            GL.DeleteTexture(id);
        }

        public static void ActivateSlot(TextureUnit slot)
        {
            GL.ActiveTexture(slot);
        }
    }


}
