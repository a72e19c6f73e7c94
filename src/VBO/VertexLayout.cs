/*
 * Describes how a vertex's floats are split into attributes. Each kind has a fixed slot: position
 * 0, normal 1, color 2, texture coordinate 3, then one slot per extra attribute from 4 on, with
 * null for an unused kind. Queries sum the dimensions of the used slots to give a vertex's total
 * size and each attribute's offset. For V3N3T2 that is 8 floats, with the texture coordinate at
 * offset 6.
 */
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;

namespace VBO
{
	public class VertexLayout
	{

		// man kan ha flera attribut per typ (utom position (använd "other' istället)
		public enum AttribType : int { POSITION = 0, NORMAL = 1, COLOR = 2, TEXCOORD = 3, OTHER = 4 };

		static string pos_name = "vPosition";
		static string col_name = "vColor";
		static string norm_name = "vNormal";
		static string tex_name = "vTexCoord";
		static string attr_name = "vAttr"; // använd fler precis som position

		private Attrib[] attribs;

		// maxlängden
		public int GetNumPossibleAttribs()
		{
			return attribs.Length;
		}

		public Attrib GetAttrib(int pos)
		{
			if (pos < attribs.Length) return attribs[pos];
			return null;
		}

		// antalet attribs
		public int GetNumAttribs()
		{ // borde cachas
			int num = 0;
			for (int i = 0; i < attribs.Length; i++) { if (attribs[i] != null) num++; }
			return num;
		}

		// Dim of attrib
		public int GetDim(AttribType type, int num = 0)
		{
			// type plus num is the slot index. An index past the array throws rather than
			// returning -1.
			if (attribs[(int)type + num] != null) return attribs[(int)type + num].Dim;
			return -1;
		}
		public int GetDim(int i)
		{
			if (attribs[i] != null) return attribs[i].Dim;
			return -1;
		}

		// Summan av alla dims
		public int GetSumDim()
		{
			int num = 0;
			for (int i = 0; i < attribs.Length; i++) { if (attribs[i] != null) num += attribs[i].Dim; }
			return num;
		}

		// Location of attrib
		public int GetLocation(AttribType type, int num = 0)
		{
			if (attribs[(int)type + num] != null) return attribs[(int)type + num].Location;
			return -1;
		}

		// Kollar om attributet används
		public bool IsUsed(AttribType type, int num = 0)
		{
			return (attribs[(int)type + num] != null);
		}

		// används av shadern
		public bool IsUsed(int index)
		{
			// Unlike IsUsed(type, num), an index past the end returns false instead of throwing.
			if (index < attribs.Length) return (attribs[index] != null);
			return false;
		}

		/// <summary>
		/// Sums the dimensions of the used slots before the requested one. For OTHER, num moves the
		/// end past earlier extras, so with V3N3T2A4A2 the second extra (num 1) has offset 3+3+2+4
		/// = 12.
		/// </summary>
		public int GetOffset(AttribType type, int num = 0)
		{
			int offset = 0;
			int ending = (int)type;
			if (type == AttribType.OTHER) ending += num;
			for (int i = 0; i < ending; i++)
			{
				if (attribs[i] != null) offset += attribs[i].Dim;
			}
			return offset;
		}

		/// <summary>
		/// The array always has five fixed slots plus one per extra. With no extras, slot 4 stays
		/// null and GetNumPossibleAttribs still returns 5. Every Attrib is created with 0 as its
		/// first argument.
		/// </summary>
		public VertexLayout(int v, int n, int c, int t, int[] a)
		{
			// snurra fram en buffer
			int num = 5 + a.Length;
			attribs = new Attrib[num];

			if (v > 0) attribs[0] = new Attrib(0, pos_name, v);
			if (n > 0) attribs[1] = new Attrib(0, norm_name, n);
			if (c > 0) attribs[2] = new Attrib(0, col_name, c);
			if (t > 0) attribs[3] = new Attrib(0, tex_name, t);
			for (int i = 0; i < a.Length; i++) { attribs[4 + i] = new Attrib(0, attr_name, a[i]); }
		}


	}
}
