/*
 * Draws meshes whose attributes sit one after another in a single buffer, using generic shader
 * attributes instead of fixed-function arrays. GetAttribLocations must run once with a linked
 * program to fill each used attribute's Location. Render then enables those locations, points each
 * one at its block, draws the indexed elements and disables them again.
 */
using OpenTK;
using OpenTK.Graphics.OpenGL;

using Utils;

namespace VBO
{
    public class VertexBufferObjectAttrib : VertexBufferObjectSep
    {
        public VertexBufferObjectAttrib(string layout_type, BufferUsageHint hint)
            : base(layout_type, hint)
        {
        }

        public void GetAttribLocations(ShaderProgram shader)
        {
            // Every possible slot is visited, but only the slots the layout marks as used are
            // touched.
            for (int i = 0; i < layout.GetNumPossibleAttribs(); i++)
            {
                if (layout.IsUsed(i))
                {
                    layout.GetAttrib(i).Location = shader.GetAttribLocation(layout.GetAttrib(i).Name);

                    GLError.Query("attriblocations: " + layout.GetAttrib(i).Name);
                }
            }
        }

        public override void Render(BeginMode mode = BeginMode.Triangles)
        {
            BindBuffers();

            GLError.Query("6");

            for (int i = 0; i < layout.GetNumPossibleAttribs(); i++)
            {
                if (layout.IsUsed(i))
                {
                    GL.EnableVertexAttribArray(layout.GetAttrib(i).Location);

                    GLError.Query("7");
                }
            }

            // next is a byte offset, and each used attribute's block follows the previous one. For
            // example, V3N3T2 with 100 points puts normals at byte 1200 and texcoords at byte
            // 2400.
            int next = 0;
            for (int i = 0; i < layout.GetNumPossibleAttribs(); i++)
            {
                if (layout.IsUsed(i))
                {
                    Attrib a = layout.GetAttrib(i);

                    GL.VertexAttribPointer(a.Location, a.Dim, VertexAttribPointerType.Float, false, 0, next);
                    GLError.Query("8");
                    next += num_points * layout.GetDim(i) * sizeof(float);
                }
            }

            GLError.Query("9");
            // Stride 0 means each block is read tightly packed, and the indices are read as
            // unsigned shorts.
            GL.DrawElements(mode, indices.Length, DrawElementsType.UnsignedShort, 0);
            GLError.Query("10");

            ReleaseBuffers();

            for (int i = 0; i < layout.GetNumPossibleAttribs(); i++)
            {
                if (layout.IsUsed(i))
                {
                    GL.DisableVertexAttribArray(layout.GetAttrib(i).Location);
                }
            }
        }
    }
}
