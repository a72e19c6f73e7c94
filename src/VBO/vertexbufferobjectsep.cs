/*
 * Loads OBJ-style mesh text into one float array laid out attribute by attribute (all positions,
 * then all normals, then all texcoords) plus an unsigned short index list. It uploads both to GL
 * buffers and draws them. LoadFromFile builds the array, indices and num_points, then hands them
 * to BufferMeshData when asked. The two BufferSomeMeshData overloads overwrite parts of the
 * uploaded buffer afterwards. Render maps each block with fixed-function client arrays, and OTHER
 * entries with generic attributes starting at FIRST_ATTRIB_REGISTER.
 */
using System;
using System.IO;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace VBO
{
    public class VertexBufferObjectSep : VertexBufferObject
    {
        public VertexBufferObjectSep(string layout_type, BufferUsageHint hint)
            : base(layout_type, hint, true)
        {
        }

        public void BufferSomeMeshData(float[] data, VertexLayout.AttribType type, int num = 0)
        {
            BindBuffers();
            // Multiplying the layout offset by num_points floats gives the byte start of that
            // attribute's block. For example, with 100 points a layout offset of 3 lands at byte
            // 1200.
            int offset = layout.GetOffset(type, num);

            offset *= num_points*sizeof(float);

            // data overwrites the buffer from that start, so its length must fit inside the store
            // uploaded by BufferMeshData.
            GL.BufferSubData<float>(BufferTarget.ArrayBuffer, (IntPtr)offset, (IntPtr)(data.Length*sizeof(float)), data);

            ReleaseBuffers();
        }

        public void BufferSomeMeshData(int start, int length)
        {
            BindBuffers();

            // start and length count floats in f, which mirrors the uploaded buffer, so the byte
            // offset is start*4.
            int offset = start*sizeof(float);

            unsafe
            {
                // Pinning f stops the garbage collector from moving it while GL reads through the
                // pointer. f[start] throws if start lies outside f.
                fixed (float* ptr = &f[start])
                {
                    GL.BufferSubData(BufferTarget.ArrayBuffer, (IntPtr)offset, (IntPtr)(length*sizeof(float)), (IntPtr)ptr);
                }
            }

            ReleaseBuffers();
        }

        public override void Render(BeginMode mode = BeginMode.Triangles)
        {
            BindBuffers();

            // Each block the layout uses gets its fixed-function array enabled. OTHER attributes
            // take consecutive generic indices until the layout reports one as unused.
            if (layout.IsUsed(VertexLayout.AttribType.POSITION))
                GL.EnableClientState(ArrayCap.VertexArray);
            if (layout.IsUsed(VertexLayout.AttribType.NORMAL))
                GL.EnableClientState(ArrayCap.NormalArray);
            if (layout.IsUsed(VertexLayout.AttribType.COLOR))
                GL.EnableClientState(ArrayCap.ColorArray);
            if (layout.IsUsed(VertexLayout.AttribType.TEXCOORD))
                GL.EnableClientState(ArrayCap.TextureCoordArray);

            int i = 0;
            while (layout.IsUsed(VertexLayout.AttribType.OTHER, i))
            {
                GL.EnableVertexAttribArray(FIRST_ATTRIB_REGISTER + i);
                i++;
            }

            // positions
            if (layout.IsUsed(VertexLayout.AttribType.POSITION))
            {
                GL.VertexPointer(layout.GetDim(VertexLayout.AttribType.POSITION), VertexPointerType.Float, 0, 0);
            }
            // ptr is a byte offset that always skips the position block. Each later block that is
            // present advances it by num_points times that block's size.
            int ptr = num_points * layout.GetDim(VertexLayout.AttribType.POSITION) * sizeof(float);

            // normals
            if (layout.IsUsed(VertexLayout.AttribType.NORMAL))
            {
                GL.NormalPointer(NormalPointerType.Float, 0, ptr);
                ptr += num_points * layout.GetDim(VertexLayout.AttribType.NORMAL) * sizeof(float);
            }
            // colors
            if (layout.IsUsed(VertexLayout.AttribType.COLOR))
            {
                GL.ColorPointer(layout.GetDim(VertexLayout.AttribType.COLOR), ColorPointerType.Float, 0, ptr);
                ptr += num_points * layout.GetDim(VertexLayout.AttribType.COLOR) * sizeof(float);
            }
            // texcoords
            if (layout.IsUsed(VertexLayout.AttribType.TEXCOORD))
            {
                GL.TexCoordPointer(layout.GetDim(VertexLayout.AttribType.TEXCOORD), TexCoordPointerType.Float, 0, ptr);
                ptr += num_points * layout.GetDim(VertexLayout.AttribType.TEXCOORD) * sizeof(float);
            }
            // others
            int j = 0;
            while (layout.IsUsed(VertexLayout.AttribType.OTHER, j))
            {
                GL.VertexAttribPointer(FIRST_ATTRIB_REGISTER + j, layout.GetDim(VertexLayout.AttribType.OTHER, j), VertexAttribPointerType.Float, false, 0, ptr);
                ptr += num_points * layout.GetDim(VertexLayout.AttribType.OTHER, j) * sizeof(float);
                j++;
            }

            // Indices come from the element buffer bound by BindBuffers, read as unsigned shorts.
            GL.DrawElements(mode, indices.Length, DrawElementsType.UnsignedShort, 0);

            ReleaseBuffers();
        }

        public override void LoadFromFile(string fn, bool buffernow)
        {
            // load file
            string[] lines = new string[0];
            // A missing file only prints a message. lines stays empty, no face line allocates v,
            // and f and indices end up empty. Other read errors propagate.
            try
            {
                lines = File.ReadAllLines(fn);
            }
            catch (FileNotFoundException)
            {
                Console.WriteLine("File " + fn + " not found.");
            }
            

            // vertices
            float[] v = new float[0];
            // indices
            // only supporting 65535
            List<UInt16> e = new List<UInt16>();
            // positions
            List<float> p = new List<float>();
            // normals
            List<float> n = new List<float>();
            // textures
            List<float> t = new List<float>();

            // unvertices
            List<float> unp = new List<float>();
            List<float> unn = new List<float>();
            List<float> unt = new List<float>();

            // Counts vertices appended for a position whose texcoord differs from the one already
            // stored for it.
            int num_new = 0;
            // Every position in the file has a slot, so positions listed after a face line fit too.
            int num_pos = lines.Count(x => x.StartsWith("v "));

            foreach (string line in lines)
            {
                // Blank or one-character lines carry no two-character tag and are skipped.
                if (line.Length < 2)
                    continue;

                string linetype = line.Substring(0, 2);
                string[] pars;

                if (linetype.Equals("v "))
                {
                    // Values are split on single spaces and the first three are parsed with the
                    // invariant culture. Decimals must therefore use a dot, with exactly one space
                    // between values.
                    pars = line.Substring(2).Split(' ');

                    for (int i = 0; i < 3; i++)
                        p.Add(float.Parse(pars[i],CultureInfo.InvariantCulture));
                }
                else if (linetype.Equals("vn"))
                {
                    // Substring(3) skips the two-letter tag and the space after it.
                    pars = line.Substring(3).Split(' ');

                    for (int i = 0; i < 3; i++)
                        n.Add(float.Parse(pars[i], CultureInfo.InvariantCulture));
                }
                else if (linetype.Equals("vt"))
                {
                    pars = line.Substring(3).Split(' ');

                    for (int i = 0; i < 2; i++)
                        t.Add(float.Parse(pars[i], CultureInfo.InvariantCulture));
                }
                else if (linetype.Equals("f "))
                {
                    // Normals begin right after the positions and texcoords after the normals,
                    // both sized from the position count of the whole file.
                    int off_n = num_pos * 3;
                    int off_t = num_pos * 6;

                    if (v.Length == 0)
                    {
                        // Room for 3 position, 3 normal and 2 texcoord floats per position; for 10
                        // positions the array holds 30+30+20 = 80 floats.
                        v = new float[num_pos * 8];

                        // 9999 marks floats that are not yet filled. The test below reads the
                        // first float of a position to tell whether that vertex slot is taken.
                        for (int i = 0; i < v.Length; i++)
                            v[i] = 9999;
                    }

                    // Empty entries are dropped, so extra spaces between face vertices are
                    // tolerated. Each entry is p, p/t, p/t/n or p//n.
                    pars = line.Substring(2).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    
                    for (int i = 0; i < pars.Length; i++)
                    {
                        string[] sub = pars[i].Split('/');
                        // Face indices are 1-based; this turns one into the first float of that
                        // position, e.g. index 4 gives 9.
                        int ptr = (ushort.Parse(sub[0]) - 1) * 3;

                        if (v[ptr] == 9999)
                        {
                            // if not occupied, copy
                            for (int j = 0; j < 3; j++)
                                v[ptr + j] = p[ptr + j];
                            // The normal and texcoord are stored in the slot of the position's
                            // index, not at their own index. In p//n, sub[1] is empty, so no
                            // texcoord is written.
                            if (sub.Length > 2)
                            {
                                int ptr2 = (ushort.Parse(sub[2]) - 1) * 3;
                                for (int j = 0; j < 3; j++)
                                    v[off_n + ptr + j] = n[ptr2 + j];
                            }
                            if (sub.Length > 1 && sub[1] != "")
                            {
                                int ptr3 = (ushort.Parse(sub[1]) - 1) * 2;
                                for (int j = 0; j < 2; j++)
                                    v[off_t + ptr / 3 * 2 + j] = t[ptr3 + j];
                            }

                            e.Add((ushort)(ptr / 3));
                        }
                        else
                        {
                            // A position seen again without a texcoord shares its first vertex.
                            if (sub.Length > 1 && sub[1] != "")
                            {
                                int ptr3 = (ushort.Parse(sub[1]) - 1) * 2;
                                // A different texcoord creates a new vertex after the originals;
                                // with 10 positions the first gets index 10 and the second 11.
                                // Every mismatch adds one, even for a pair seen before. A
                                // differing normal alone reuses the existing vertex.
                                if (v[off_t + ptr / 3 * 2] != t[ptr3] || v[off_t + ptr / 3 * 2 + 1] != t[ptr3 + 1])
                                {

                                    for (int j = 0; j < 2; j++)
                                    {
                                        unt.Add(t[ptr3 + j]);
                                    }
                                    for (int j = 0; j < 3; j++)
                                    {
                                        unp.Add(p[ptr + j]);
                                    }
                                    if (sub.Length > 2)
                                    {
                                        int ptr2 = (ushort.Parse(sub[2]) - 1) * 3;
                                        for (int j = 0; j < 3; j++)
                                        {
                                            unn.Add(n[ptr2 + j]);
                                        }
                                    }

                                    ushort nowind = (ushort)(num_pos + num_new);
                                    e.Add(nowind);

                                    num_new++;
                                }
                                else
                                {
                                    e.Add((ushort)(ptr/3));
                                }
                            }
                            else
                                e.Add((ushort)(ptr / 3));
                        }
                    }
                }
            }

            // num_points counts the original positions plus the appended vertices.
            num_points = p.Count / 3 + num_new;
            indices = e.ToArray();

            if (num_new > 0)
            {
                // The appended data is spliced in after each block, keeping the block layout. With
                // 10 positions and 2 new vertices, the 96 floats hold positions at 0–29 and new
                // positions at 30–35. Normals follow at 36–65, new normals at 66–71, texcoords at
                // 72–91 and new texcoords at 92–95.
                float[] tmp = new float[v.Length + num_new * 8];
                int off = 0;
                Array.Copy(v, 0, tmp, off, p.Count);
                off += p.Count;
                Array.Copy(unp.ToArray(), 0, tmp, off, unp.Count);
                off += unp.Count;
                Array.Copy(v, p.Count, tmp, off, p.Count);
                off += p.Count;
                Array.Copy(unn.ToArray(), 0, tmp, off, unn.Count);
                off += unn.Count;
                Array.Copy(v, p.Count + p.Count, tmp, off, p.Count * 2 / 3);
                off += p.Count * 2 / 3;
                Array.Copy(unt.ToArray(), 0, tmp, off, unt.Count);
                f = tmp;
            }
            else
            {
                f = v;
            }

            if(buffernow)
                BufferMeshData(f, indices);
        }
        
        public void BufferMeshData(float[] vertices, ushort[] indices)
        {
            f = vertices;
            this.indices = indices;

            int stride = layout.GetSumDim();

            // num_points is recomputed from the array length and the layout's summed dimensions;
            // 96 floats over 8 gives 12.
            num_points = vertices.Length / stride;

            BindBuffers();

            // BufferData replaces both stores with StreamDraw usage. Later partial updates must
            // stay within these sizes.
            GL.BufferData<float>(BufferTarget.ArrayBuffer, (IntPtr)(vertices.Length*sizeof(float)), vertices, BufferUsageHint.StreamDraw);

            GL.BufferData<ushort>(BufferTarget.ElementArrayBuffer, (IntPtr)(indices.Length*sizeof(ushort)), indices, BufferUsageHint.StreamDraw);

            ReleaseBuffers();
        }
    }
}
