/*
 * Creates an empty depth texture, 24-bit by default, with linear filtering and edge clamping,
 * which FBO attaches as its depth target.
 */
using System;
using OpenTK.Graphics.OpenGL;


namespace Utils
{
    public class DepthTexture : Texture
    {
        public DepthTexture(
            int width, 
            int height,
            PixelInternalFormat depthformat = PixelInternalFormat.DepthComponent24)
                : base("", TextureUnit.Texture0, 0, 0)
        {
            

			GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (float)TextureMagFilter.Linear);
			GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (float)TextureMinFilter.Linear);
			GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (float)TextureWrapMode.ClampToEdge);
			GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (float)TextureWrapMode.ClampToEdge);
			// IntPtr.Zero allocates storage in depthformat without uploading anything;
			// PixelType.Float only describes that absent data.
			GL.TexImage2D(
				  TextureTarget.Texture2D,
				  0,
				  depthformat,
				  width,
				  height,
				  0,
				  PixelFormat.DepthComponent,
				  PixelType.Float,
				  IntPtr.Zero
				  );

            Unbind();
        }
    }
}
