using System;
using System.Collections.Generic;
using System.Linq;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;

namespace VBO
{
	/// <summary>
	/// Base for GL vertex buffers. Subclasses fill and draw the data, and this class owns the
	/// buffer ids and the parsed layout.
	/// </summary>
	public abstract class VertexBufferObject
	{

		// Array-data
		protected float[] f;
		protected int num_points;
		protected ushort[] indices;

		// Hantering
		protected uint[] VBOid = null;
		protected string layout_type;
		protected VertexLayout layout = null;
		protected bool use_indices = false;
		protected BufferUsageHint bufferusagehint;
		protected static int FIRST_ATTRIB_REGISTER = 8;
		private int v_ind = 0, i_ind = 1; // hårdkoda med 0,1 för enklare och bättre arrayer

		abstract public void Render(BeginMode mode = BeginMode.Triangles);
		abstract public void LoadFromFile(string fn, bool buffernow);

		public VertexBufferObject(string layout_type, BufferUsageHint bufferusagehint, bool use_indices)
		{
			this.use_indices = use_indices;
			// Slot 0 of VBOid is the vertex buffer and slot 1 the index buffer, which is bound only
			// when use_indices is set. Both exist, since loading a file turns indices on.
			int num = 2;

			VBOid = new uint[num];
			GL.GenBuffers(num, VBOid);

			// fixa ihop vertex-attribut-layout
			if (ParseLayoutType(layout_type) < 0)
				throw new ArgumentException("Unknown vertex layout " + layout_type);
			this.layout_type = layout_type;
			this.bufferusagehint = bufferusagehint;
		}

		protected void BindBuffers()
		{
			if (VBOid != null)
			{
				GL.BindBuffer(BufferTarget.ArrayBuffer, VBOid[v_ind]);
				if (use_indices) GL.BindBuffer(BufferTarget.ElementArrayBuffer, VBOid[i_ind]);
			}
		}
		protected void ReleaseBuffers()
		{
			GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
			if (use_indices) GL.BindBuffer(BufferTarget.ElementArrayBuffer, 0);

		}


		/// <summary>
		/// Initierar attributarrayen med rätt attributtyper och storlekar. Iochmed detta fattar shadern "hur" vertexattribut ska hanteras
		/// </summary>
		/// <param name="layout_type">layouttyp, ex layouttypen P3N3T3A4 (position (3 dim)) </param>
		protected int ParseLayoutType(string layout_type)
		{
			int size = 0, psize = 0, nsize = 0, csize = 0, tsize = 0;
			int fsize = 0;
			List<int> aonsize = new List<int>();

			// The layout is read as letter-digit pairs, case-insensitive, with one digit per pair.
			// "V3N3T2" gives v=3, n=3, t=2. A trailing unpaired character is skipped. A size above
			// 4 or an unknown letter returns -1 and leaves layout unset, and the constructor throws.
			for (int i = 0; i < layout_type.Length - 1; i += 2)
			{
				char t = char.ToLower(layout_type[i]);
				if (char.IsLetter(t))
				{
					if (char.IsDigit(layout_type[i + 1]))
					{
						size = int.Parse(new String(layout_type[i + 1], 1));
						if (size > 4)
						{
							// error: u r a dumbass
							return -1;
						}
						switch (t)
						{
							// 'v' is the position letter here.
							case 'v': psize = size;
								break;
							case 'n': nsize = size;
								break;
							case 'c': csize = size;
								break;
							case 't': tsize = size;
								break;
							case 'a': aonsize.Add(size);
								break;
							case 'b':
							case 'u':
							default:
								return -1;
						}
						fsize += size;

					}
					else
					{
						return -1;
					}
				}
				else
				{

					return -1;
				}
			}

			layout = new VertexLayout(psize, nsize, csize, tsize, aonsize.ToArray());
			return 0;
		}



		/// <summary>
		/// The vertex index of an OBJ face corner. A corner seen before reuses its vertex; the first
		/// corner of a position takes that position's slot, and a position that comes back with
		/// another normal or texture coordinate gets a vertex of its own in extra, after the slots.
		/// </summary>
		protected static ushort AddCorner<T>(Dictionary<string, ushort> corners, string corner, ushort id, T vertex, T[] slots, bool[] taken, List<T> extra)
		{
			ushort vid;
			if (!corners.TryGetValue(corner, out vid))
			{
				vid = taken[id] ? (ushort)(slots.Length + extra.Count) : id;
				if (taken[id])
					extra.Add(vertex);
				else
					slots[id] = vertex;
				taken[id] = true;
				corners.Add(corner, vid);
			}
			return vid;
		}

		/// <summary>
		/// Adds a face's corners as a fan of triangles, so a face of more than three corners matches
		/// the default Triangles mode.
		/// </summary>
		protected static void AddFan(List<ushort> face, List<ushort> indices)
		{
			for (int i = 2; i < face.Count; ++i)
			{
				indices.Add(face[0]);
				indices.Add(face[i - 1]);
				indices.Add(face[i]);
			}
		}

		/// <summary>
		/// This frees every id generated in the constructor, the vertex and the index buffer.
		/// </summary>
		public void Delete()
		{
			GL.DeleteBuffers(VBOid.Length, VBOid);
		}



	}
}
