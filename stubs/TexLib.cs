// Stand-in for TexLib, the outside texture and bitmap-font helper that this program was written
// against and that no package registry serves. Only the members the program calls are here.
using System.Drawing;
using System.Drawing.Imaging;
using OpenTK.Graphics.OpenGL;

namespace TexLib
{
    /// <summary>
    /// Loads image files into GL textures.
    /// </summary>
    public static class TexUtil
    {
        /// <summary>
        /// Uploads the image as an RGBA 2D texture with linear filtering and returns its id, left
        /// bound to Texture2D so the caller can go on with it (Program builds mipmaps next).
        /// </summary>
        public static int CreateTextureFromFile(string path)
        {
            using (Bitmap bitmap = new Bitmap(path))
            {
                BitmapData data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                    ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

                int id = GL.GenTexture();
                GL.BindTexture(TextureTarget.Texture2D, id);
                GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba, data.Width, data.Height, 0,
                    OpenTK.Graphics.OpenGL.PixelFormat.Bgra, PixelType.UnsignedByte, data.Scan0);
                bitmap.UnlockBits(data);

                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Linear);
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);
                return id;
            }
        }
    }

    /// <summary>
    /// Bitmap font whose texture holds the 256 character codes as a 16 by 16 grid of cells, row
    /// by row from the top left.
    /// </summary>
    public class TextureFont
    {
        private int texture_id;

        public TextureFont(int textureId)
        {
            texture_id = textureId;
        }

        /// <summary>
        /// Draws the text as textured quads, one unit per glyph, from the current origin along +x.
        /// </summary>
        public void WriteString(string text)
        {
            GL.BindTexture(TextureTarget.Texture2D, texture_id);
            GL.Begin(PrimitiveType.Quads);
            for (int i = 0; i < text.Length; i++)
            {
                int code = text[i] & 0xFF;
                float u = (code % 16) / 16f;
                float v = (code / 16) / 16f;
                float cell = 1 / 16f;

                GL.TexCoord2(u, v + cell); GL.Vertex2(i, 0);
                GL.TexCoord2(u + cell, v + cell); GL.Vertex2(i + 1, 0);
                GL.TexCoord2(u + cell, v); GL.Vertex2(i + 1, 1);
                GL.TexCoord2(u, v); GL.Vertex2(i, 1);
            }
            GL.End();
            GL.BindTexture(TextureTarget.Texture2D, 0);
        }
    }
}
