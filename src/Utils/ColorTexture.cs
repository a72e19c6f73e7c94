/*
 * Creates an empty RGBA texture of the given size with edge clamping and linear filtering, which
 * FBO attaches as a color target.
 */
using System;
using OpenTK.Graphics.OpenGL;

namespace Utils
{
    public class ColorTexture : Texture
    {
         public ColorTexture(
            int width,
            int height)
            : base("", TextureUnit.Texture0, 0, 0)
        {
            
            // The base constructor generates and binds a texture on unit 0, so these parameter
            // calls and the allocation below apply to it.
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (float)TextureWrapMode.ClampToEdge);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (float)TextureWrapMode.ClampToEdge);
            // A zero data pointer only allocates width x height RGBA bytes; the contents stay
            // undefined until rendered into.
            GL.TexImage2D(
                  TextureTarget.Texture2D,
                  0,
                  PixelInternalFormat.Rgba,
                  width,
                  height,
                  0,
                  PixelFormat.Rgba,
                  PixelType.UnsignedByte,
                  IntPtr.Zero
                  );
            
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (float)TextureMagFilter.Linear);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (float)TextureMinFilter.Linear);

            Unbind();
        }
    }
}
