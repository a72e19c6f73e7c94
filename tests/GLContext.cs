using System;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using Utils;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One hidden window whose GL context the GL tests share. They run in one collection, so one at a
/// time on the thread that made the context current.
/// </summary>
public class GLContext : IDisposable
{
    public const int Size = 256;

    private GameWindow window;

    public GLContext()
    {
        window = new GameWindow(Size, Size, GraphicsMode.Default, "tests");
    }

    /// <summary>
    /// Makes the context current and sets the frame up as Game does: the same perspective, an
    /// identity modelview, a cleared screen and an empty SharedData sized to the frame.
    /// </summary>
    public void Begin()
    {
        window.MakeCurrent();
        GL.Viewport(0, 0, Size, Size);
        Matrix4 perspective = Matrix4.CreatePerspectiveFieldOfView((float)Math.PI / 4.0f, 1.0f, 1.0f, 30);
        GL.MatrixMode(MatrixMode.Projection);
        GL.LoadMatrix(ref perspective);
        GL.MatrixMode(MatrixMode.Modelview);
        GL.LoadIdentity();
        GL.ClearColor(0.0f, 0.0f, 0.0f, 0.0f);
        GL.Enable(EnableCap.DepthTest);
        Clear();
        SharedData.Init();
        SharedData.window_width = Size;
        SharedData.window_height = Size;
    }

    public void Clear()
    {
        GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
    }

    /// <summary>
    /// RGBA bytes of the frame, bottom row first.
    /// </summary>
    public byte[] Pixels()
    {
        byte[] pixels = new byte[Size * Size * 4];
        GL.ReadPixels(0, 0, Size, Size, PixelFormat.Rgba, PixelType.UnsignedByte, pixels);
        return pixels;
    }

    /// <summary>
    /// How many pixels of the frame are not black.
    /// </summary>
    public int Lit()
    {
        byte[] pixels = Pixels();
        int lit = 0;
        for (int i = 0; i < pixels.Length; i += 4)
        {
            if (pixels[i] + pixels[i + 1] + pixels[i + 2] > 30)
                lit++;
        }
        return lit;
    }

    /// <summary>
    /// The lowest and highest rows that hold a lit pixel, or (-1, -1) for a black frame.
    /// </summary>
    public Tuple<int, int> LitRows()
    {
        byte[] pixels = Pixels();
        int low = -1, high = -1;
        for (int i = 0; i < pixels.Length; i += 4)
        {
            if (pixels[i] + pixels[i + 1] + pixels[i + 2] > 30)
            {
                int row = i / 4 / Size;
                if (low < 0)
                    low = row;
                high = row;
            }
        }
        return Tuple.Create(low, high);
    }

    /// <summary>
    /// Registers a shader the way OnLoad does, with the positions on attribute 0 and the texture
    /// coordinates on 3.
    /// </summary>
    public static ShaderProgram AddShader(string name, string frag, string vert)
    {
        ShaderProgram shader = new ShaderProgram();
        shader.LoadFromString(frag, ShaderType.FragmentShader);
        shader.LoadFromString(vert, ShaderType.VertexShader);
        shader.SetAttribLocation("vTexCoord", 3);
        shader.SetAttribLocation("vPosition", 0);
        shader.Link();
        SharedData.AddShader(name, shader);
        return shader;
    }

    public void Dispose()
    {
        window.Dispose();
    }
}

[CollectionDefinition("GL")]
public class GLCollection : ICollectionFixture<GLContext>
{
}
