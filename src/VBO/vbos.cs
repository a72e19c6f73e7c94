using OpenTK;
using OpenTK.Graphics.OpenGL;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;

namespace VBO
{
	/// <summary>
	/// A space devoted to storing instances of VertexBufferObject's 
	/// derived classes, for the forms of geometry that have thier own unique
	/// vertex structures and reference VBO source code different than the rest
	/// of the VBOs.
	/// </summary>
	
	[Serializable]
	public struct VertexVNT
	{
		public Vector3 Position;
		public Vector3 Normal;
		public Vector2 TexCoord;

		/// <summary>
		/// 32 bytes is 3+3+2 floats of 4 bytes, matching the 0, 12 and 24 attribute offsets passed
		/// in Render.
		/// </summary>
		public static int Stride() { return 32; }
	}

	public class VertexBufferObjectILVNT : VertexBufferObject
	{
		/// <summary>
		/// Vertices need to be stored seperately for a vertex buffer object interleaved
		/// </summary>
		private VertexVNT[] vertices;

		public VertexBufferObjectILVNT(BufferUsageHint bufferusagehint = BufferUsageHint.StaticDraw, bool use_indices = true) : base("V3N3T2", bufferusagehint, use_indices)
		{

		}

		public void BufferMeshData(VertexVNT[] vertices, ushort[] indices = null)
		{
			this.vertices = vertices;
			this.indices = indices;

			// Passing indices turns indexed drawing on even if the buffer was built without it.
			if (indices != null && !use_indices) use_indices = true;

			BindBuffers();
			//Buffer data for XYZ NXNYNZ ST
			GL.BufferData<VertexVNT>(BufferTarget.ArrayBuffer, (IntPtr)(vertices.Length * VertexVNT.Stride()), vertices, bufferusagehint);

			if (use_indices && indices != null)
				GL.BufferData<ushort>(BufferTarget.ElementArrayBuffer, (IntPtr)(indices.Length * sizeof(ushort)), indices, BufferUsageHint.StaticDraw);
			ReleaseBuffers();
		}

		public override void Render(BeginMode mode = BeginMode.Triangles)
		{
			GL.EnableClientState(ArrayCap.VertexArray);
			GL.EnableClientState(ArrayCap.NormalArray);
			GL.EnableClientState(ArrayCap.TextureCoordArray);

			this.BindBuffers();
			GL.VertexPointer(3, VertexPointerType.Float, VertexVNT.Stride(), (IntPtr)0);
			GL.NormalPointer(NormalPointerType.Float, VertexVNT.Stride(), (IntPtr)12);
			// first texture coordinates
			GL.TexCoordPointer(2, TexCoordPointerType.Float, VertexVNT.Stride(), (IntPtr)(24));
			if (use_indices && indices != null)
			{
				GL.DrawElements(mode, this.indices.Length, DrawElementsType.UnsignedShort, (IntPtr)0);
			}
			else
			{
				GL.DrawArrays(mode, 0, this.vertices.Length);
			}

            this.ReleaseBuffers();

			GL.DisableClientState(ArrayCap.VertexArray);
			GL.DisableClientState(ArrayCap.NormalArray);
			GL.DisableClientState(ArrayCap.TextureCoordArray);
		}

        /// <summary>
        /// Loads the data from filestorage, needs to know how to construct object.
        /// </summary>
        /// <param name="fn">The path of the file to be loaded.</param>
        /// <param name="buffernow">If set to <c>true</c> then buffer mesh data now.</param>
		public override void LoadFromFile(string fn, bool buffernow = true)
		{
			string[] lines = new string[0];
			try { lines = File.ReadAllLines(fn); }
            catch (FileNotFoundException) { Console.WriteLine("File " + fn + " not found."); return; }

            VertexVNT[] vertices = new VertexVNT[0];
            List<ushort> indices = new List<ushort>();
            Dictionary<string, ushort> corners = new Dictionary<string, ushort>();
            List<VertexVNT> extra = new List<VertexVNT>();
            bool[] taken = new bool[0];

            List<Vector3> positions = new List<Vector3>();
            List<Vector3> normals = new List<Vector3>();
            List<Vector2> texc = new List<Vector2>();

            foreach (string line in lines)
            {
                if (line.Length < 2)
                {
                    continue;
                }
                string temp = line.Substring(0, 2);
                if (temp.Equals("v "))
                { //consider the case where the next character is a space
                    string[] lsplit = line.Substring(2).Split(new char[] { ' ' });
                    Vector3 newpos = new Vector3()
                    {
                        X = float.Parse(lsplit[0], CultureInfo.InvariantCulture),
                        Y = float.Parse(lsplit[1], CultureInfo.InvariantCulture),
                        Z = float.Parse(lsplit[2], CultureInfo.InvariantCulture)
                    };
                    positions.Add(newpos);
                }
                else if (temp.Equals("vn"))
                { //consider the case where the next character is a space
                    // Substring(3) assumes exactly one space after the two-letter tag; a doubled
                    // space yields an empty first token and float.Parse throws.
                    string[] lsplit = line.Substring(3).Split(new char[] { ' ' });
                    Vector3 newnorm = new Vector3()
                    {
                        X = float.Parse(lsplit[0], CultureInfo.InvariantCulture),
                        Y = float.Parse(lsplit[1], CultureInfo.InvariantCulture),
                        Z = float.Parse(lsplit[2], CultureInfo.InvariantCulture)
                    };
                    // Normals are normalised on load, so unnormalised file normals are still
                    // usable for lighting.
                    newnorm = Vector3.Normalize(newnorm);
                    normals.Add(newnorm);
                }
                else if (temp.Equals("vt"))
                { //consider the case where the next character is a space
                    string[] lsplit = line.Substring(3).Split(new char[] { ' ' });
                    Vector2 newv01 = new Vector2()
                    {
                        X = float.Parse(lsplit[0], CultureInfo.InvariantCulture),
                        Y = float.Parse(lsplit[1], CultureInfo.InvariantCulture)
                    };
                    texc.Add(newv01);
                }
				else if (temp.Equals("f "))
                {

					// vertices have now been loaded, prepare vertices
					if (vertices.Length == 0)
					{
						// One slot for each position in the file, so positions listed after a
						// face line fit too.
						vertices = new VertexVNT[lines.Count(l => l.StartsWith("v "))];
						taken = new bool[vertices.Length];
					}

					//building edges, need to account for texcoords and normals
					string[] lsplit = line.Substring(2).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries); //process the three components of the face
                    List<ushort> face = new List<ushort>();
                    for (int i = 0; i < lsplit.Length; ++i)
                    {
                        //current piece of description
                        string curr = lsplit[i];
                        string[] item = curr.Split(new char[] { '/' });
                        // OBJ indices are 1-based, so one is subtracted; negative relative indices
                        // fail to parse as ushort, and an index of 0 wraps to 65535.
                        ushort id = (ushort)(ushort.Parse(item[0]) - 1);

                        Vector2 v01 = new Vector2();
                        Vector3 v1 = new Vector3();

						Vector3 pos = positions[id];

						// An empty texture slot, as in "1//3", leaves the coordinate at zero.
						if (item.Length > 1 && item[1] != "")
                        {
                            ushort id01 = (ushort)(ushort.Parse(item[1]) - 1);
                            v01 = texc[id01];
                        }
                        if (item.Length > 2)
                        {
                            ushort id1 = (ushort)(ushort.Parse(item[2]) - 1);
                            v1 = normals[id1];
                        }

						VertexVNT vertex = new VertexVNT()
						{
							TexCoord = v01,
							Normal = v1,
							Position = pos
						};

						face.Add(AddCorner(corners, curr, id, vertex, vertices, taken, extra));
					}
					AddFan(face, indices);
                }
            }

            vertices = vertices.Concat(extra).ToArray();
            use_indices = true;

			if (buffernow)
				BufferMeshData(vertices, indices.ToArray());
			else
			{
				this.vertices = vertices;
				this.indices = indices.ToArray();
			}
		}

    }
}

namespace VBO
{
	/// <summary>
	/// A space devoted to storing instances of VertexBufferObject's 
	/// derived classes, for the forms of geometry that have thier own unique
	/// vertex structures and reference VBO source code different than the rest
	/// of the VBOs.
	/// </summary>
	[Serializable]
	public struct VertexVN
	{
		public Vector3 Position;
		public Vector3 Normal;
		/// <summary>
		/// 24 bytes is two Vector3s, matching the normal offset of 12 in Render.
		/// </summary>
		public static int Stride() { return 24; }
	}

	public class VertexBufferObjectILVN : VertexBufferObject
	{
		/// <summary>
		/// Vertices need to be stored seperately for a vertex buffer object interleaved
		/// </summary>
		private VertexVN[] vertices;

		public VertexBufferObjectILVN(BufferUsageHint bufferusagehint = BufferUsageHint.StaticDraw, bool use_indices = true) : base("V3N3", bufferusagehint, use_indices)
		{

		}

		public void BufferMeshData(VertexVN[] vertices, ushort[] indices = null)
		{
			this.vertices = vertices;
			this.indices = indices;
			BindBuffers();
			//Buffer data for XYZ NXNYNZ
			GL.BufferData<VertexVN>(BufferTarget.ArrayBuffer, (IntPtr)(vertices.Length * VertexVN.Stride()), vertices, bufferusagehint);
			if (use_indices && indices != null)
                GL.BufferData<ushort>(BufferTarget.ElementArrayBuffer, (IntPtr)(indices.Length * sizeof(ushort)), indices, BufferUsageHint.StaticDraw);
			ReleaseBuffers();
		}

		public override void Render(BeginMode mode = BeginMode.Triangles)
		{
			GL.EnableClientState(ArrayCap.VertexArray);
			GL.EnableClientState(ArrayCap.NormalArray);

			this.BindBuffers();
			GL.VertexPointer(3, VertexPointerType.Float, VertexVN.Stride(), (IntPtr)0);
			GL.NormalPointer(NormalPointerType.Float, VertexVN.Stride(), (IntPtr)12);
			if (use_indices && indices != null)
				GL.DrawElements(mode, this.indices.Length, DrawElementsType.UnsignedShort, (IntPtr)0);
			else
			{
                GL.DrawArrays(mode, 0, this.vertices.Length);
            }
			this.ReleaseBuffers();

			GL.DisableClientState(ArrayCap.VertexArray);
			GL.DisableClientState(ArrayCap.NormalArray);
		}

        /// <summary>
        /// Loads a <f>*.obj</f> file and instantiates VertexVN's as needed.
        /// </summary>
        /// <param name="fn"></param>
        /// <param name="buffernow"></param>
        public override void LoadFromFile(string fn, bool buffernow = true)
		{
			string[] lines = new string[0];
			try { lines = File.ReadAllLines(fn); }
			catch (FileNotFoundException) { Console.WriteLine("File " + fn + " not found."); return; }

			VertexVN[] vertices = new VertexVN[0];
			List<ushort> indices = new List<ushort>();
			Dictionary<string, ushort> corners = new Dictionary<string, ushort>();
			List<VertexVN> extra = new List<VertexVN>();
			bool[] taken = new bool[0];

			List<Vector3> positions = new List<Vector3>();
			List<Vector3> normals = new List<Vector3>();

			foreach (string line in lines)
			{
				if (line.Length < 2)
				{
					continue;
				}
				string temp = line.Substring(0, 2);
				if (temp.Equals("v "))
                { //consider the case where the next character is a space
					string[] lsplit = line.Substring(2).Split(new char[] { ' ' });
					Vector3 newpos = new Vector3()
					{
						X = float.Parse(lsplit[0], CultureInfo.InvariantCulture),
						Y = float.Parse(lsplit[1], CultureInfo.InvariantCulture),
						Z = float.Parse(lsplit[2], CultureInfo.InvariantCulture)
					};
					positions.Add(newpos);
				}
				else if (temp.Equals("vn"))
                { //consider the case where the next character is a space
					string[] lsplit = line.Substring(3).Split(new char[] { ' ' });
					Vector3 newnorm = new Vector3()
					{
						X = float.Parse(lsplit[0], CultureInfo.InvariantCulture),
						Y = float.Parse(lsplit[1], CultureInfo.InvariantCulture),
						Z = float.Parse(lsplit[2], CultureInfo.InvariantCulture)
					};
					newnorm = Vector3.Normalize(newnorm);
					normals.Add(newnorm);
				}
				else if (temp.Equals("f "))
				{
					if (vertices.Length == 0)
					{
						// As in the textured loader, one slot for each position in the file.
						vertices = new VertexVN[lines.Count(l => l.StartsWith("v "))];
						taken = new bool[vertices.Length];
					}

					//building edges, need to account for texcoords and normals
					string[] lsplit = line.Substring(2).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries); //process the three components of the face
					List<ushort> face = new List<ushort>();
					for (int i = 0; i < lsplit.Length; ++i)
					{
						//current piece of description
						string curr = lsplit[i];
						string[] item = curr.Split(new char[] { '/' });

						Vector3 v1 = new Vector3();
						ushort id = (ushort)(ushort.Parse(item[0]) - 1);
						Vector3 pos = positions[id];

						if (item.Length > 2)
                        {
							ushort id1 = (ushort)(ushort.Parse(item[2]) - 1);
							v1 = normals[id1];
						}


						VertexVN vertex = new VertexVN()
						{
							Normal = v1,
							Position = pos
						};

						face.Add(AddCorner(corners, curr, id, vertex, vertices, taken, extra));
					}
					AddFan(face, indices);
				}
			}

			vertices = vertices.Concat(extra).ToArray();
			use_indices = true;

			if(buffernow) BufferMeshData(vertices, indices.ToArray());
			else { this.vertices = vertices; this.indices = indices.ToArray(); }
		}

		public VertexVN[] GetVertices()
        {
			return this.vertices;
        }
    }
}

namespace VBO
{
	[Serializable]
	public struct VertexVC
	{
		public Vector3 Position;
		public Vector4 Color;

		/// <summary>
		/// 28 bytes: three position floats followed by four colour floats at offset 12.
		/// </summary>
		public static int Stride() { return sizeof ( float ) * 3 + ( sizeof ( float ) * 4 ); }
	}

	public class VertexBufferObjectILVC : VertexBufferObject
	{
		/// <summary>
		/// Vertices need to be stored seperately for a vertex buffer object interleaved
		/// </summary>
		private VertexVC[] vertices;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:VBO.VertexBufferObjectILVC"/> class.
        /// </summary>
        /// <param name="bufferusagehint">Bufferusagehint is the specific style that the OpenTK GL 
        /// utility will use to maintain this buffer in memory. Refer to OpenTK.GL 
        /// documentation for details of the buffer usage hint enumerator.</param>
        /// <param name="use_indices">If set to <c>true</c> the buffer is drawn through an index array.</param>
        public VertexBufferObjectILVC(BufferUsageHint bufferusagehint = BufferUsageHint.StaticDraw, bool use_indices = true) : base("V3C4", bufferusagehint, use_indices)
		{
			this.use_indices = use_indices;
		}

		public override void LoadFromFile(string fn = "", bool buffernow = false)
		{
		}

		public void BufferMeshData(VertexVC[] vertices, ushort[] indices = null)
		{
			this.vertices = vertices;
			this.indices = indices;
			// A null index array switches this buffer to non-indexed drawing for all later
			// renders.
			if (indices == null)
				use_indices = false;

			BindBuffers();
			int size = vertices.Length * VertexVC.Stride();
			GL.BufferData<VertexVC>(BufferTarget.ArrayBuffer, (IntPtr)size, vertices, bufferusagehint);
			if (use_indices)
				GL.BufferData<ushort>(BufferTarget.ElementArrayBuffer, (IntPtr)(indices.Length * sizeof(ushort)), indices, BufferUsageHint.StaticDraw);

			ReleaseBuffers();
		}

		/// <summary>
		/// Start and length are in vertices, not bytes; start must be a valid index and
		/// start+length must not exceed the array, or the pinned read runs past it.
		/// </summary>
		public unsafe void BufferSomeMeshData(int start, int length)
        {
			BindBuffers();
			int offset = start * VertexVC.Stride();
			// The array is pinned so the GL upload can read straight from managed memory without
			// it moving.
			fixed (VertexVC* ptr = &vertices[start])
			{
				GL.BufferSubData(BufferTarget.ArrayBuffer, (IntPtr)offset, (IntPtr)(length * VertexVC.Stride()), (IntPtr)ptr);
			}
			ReleaseBuffers();
		}

		public override void Render(BeginMode mode = BeginMode.Triangles)
		{
			GL.EnableClientState(ArrayCap.VertexArray);
            GL.EnableClientState(ArrayCap.ColorArray);

			BindBuffers();
			GL.VertexPointer(3, VertexPointerType.Float, VertexVC.Stride(), (IntPtr)0);
			GL.ColorPointer(4, ColorPointerType.Float, VertexVC.Stride(), (IntPtr)(12));
			if (use_indices)
				GL.DrawElements(mode, this.indices.Length, DrawElementsType.UnsignedShort, (IntPtr)0);
			else
			{
				// Unlike the other layouts, this draws every vertex in the array.
				GL.DrawArrays(mode, 0, this.vertices.Length);
			}
			ReleaseBuffers();

			GL.DisableClientState(ArrayCap.VertexArray);
            GL.DisableClientState(ArrayCap.ColorArray);

		}
	}
}
