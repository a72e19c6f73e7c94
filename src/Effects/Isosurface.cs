/*
 * Builds a regular 3D grid of sample points, derives gradients from a scalar field stored beside
 * them, splits every grid cell into tetrahedra and draws them through a vertex, geometry and
 * fragment shader as lines-adjacency primitives of four vertices each. All per-point data lives in
 * one float array: positions for every point first, then a block of four floats per point holding
 * a gradient and the scalar value. The calls depend on each other in order: the constructor,
 * GenerateField, writing the scalar values, ComputeGradients, TetrahedeIt, then Update and Render;
 * CleanUp needs the buffer that TetrahedeIt creates.
 */
using System.Collections.Generic;
using System.Linq;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using Utils;
using VBO;

namespace Effects
{
    public class Isosurface
    {
        /// <summary>
        /// Holds num_points*7 floats: x, y, z of point i at 3*i, then, starting at num_points*3,
        /// the gradient x, y, z at 4*i and the scalar value at 4*i+3 within that block.
        /// </summary>
        protected float[] vertices;
        protected float[] gradients;

        protected int num_points;
        protected Vector3 light_pos;
        protected Vector4 color;
    
        protected  VertexBufferObjectAttrib vbo_tetr;
        protected ShaderProgram shader;
        protected int xdim;
        protected int ydim;
        protected int zdim;

        public Vector3 LightPos
        {
            get { return light_pos; }
            set { light_pos = value; }
        }

        public Vector4 Color
        {
            get { return color; }
            set { color = value; }
        }

        public float IsoValue
        {
            get { return isovalue; }
            set { isovalue = value; }
        }

        /// <summary>
        /// Flattens grid coordinates with z varying fastest, the same order GenerateField writes
        /// points in; e.g. with ydim 5 and zdim 6, (1, 2, 3) gives 30 + 12 + 3 = 45.
        /// </summary>
        protected int getVind(int x, int y, int z)
        {
            return x * ydim * zdim + y * zdim + z;
        }

        protected float max_x = 0, max_y = 0, max_z = 0;
        protected float min_x = 0, min_y = 0, min_z = 0;

        float isovalue = 0.4f;
        public bool showpoints = true;
        public bool showtetrahedons = true;
        public bool showmesh = false;


        /// <summary>
        /// Only loads the three shader stages; linking happens in TetrahedeIt, so Update and Render
        /// depend on that call having run.
        /// </summary>
        public Isosurface()
        {
            shader = new ShaderProgram();
            shader.LoadFromString(SharedData.isosurface_vert, ShaderType.VertexShader);
            shader.LoadFromString(SharedData.isosurface_frag, ShaderType.FragmentShader);
            shader.LoadFromString(SharedData.isosurface_geom, ShaderType.GeometryShader);

            color = new Vector4(0.3f, 0.1f, 0.2f,1);
            light_pos = new Vector3(1, 1, 1);
        }

        public void CleanUp()
        {
            shader.Delete();
            vbo_tetr.Delete();
        }

        public void GenerateField(Vector3 dim, Vector3 min, Vector3 max)
        {
            // generate vertices, and setup scalarfield
            xdim = (int)dim.X;
            ydim = (int)dim.Y;
            zdim = (int)dim.Z;

            num_points = xdim * ydim * zdim;
            // The fresh array starts zeroed, so every gradient and scalar slot is 0 until written.
            vertices =  new float[num_points * 7];

            // Each axis needs at least two points, since the spacing divides by dim - 1; e.g. min
            // 0, max 1 and 5 points give spacing 0.25 and coordinates 0, 0.25, 0.5, 0.75, 1.
            float dx = (max.X - min.X) / (xdim - 1);
            float dy = (max.Y - min.Y) / (ydim - 1);
            float dz = (max.Z - min.Z) / (zdim - 1);

            for (int ind = 0, x = 0; x < xdim; x++)
            {
                for (int y = 0; y < ydim; y++)
                {
                    for (int z = 0; z < zdim; z++)
                    {
                        // ind advances by 3 per point in the same x, y, z nesting as getVind, so
                        // point i's position lands at 3*i.
                        vertices[ind] = min.X + x * dx;
                        vertices[ind + 1] = min.Y + y * dy;
                        vertices[ind + 2] = min.Z + z * dz;

                        // scalar field to be filled later

                        ind += 3;
                    }
                }
            }
        }

        /// <summary>
        /// Only interior points get a gradient; points on the grid's faces keep the zero left by
        /// GenerateField.
        /// </summary>
        public void ComputeGradients()
        {
            int offset = num_points*3;
            // Each component is (lower-index neighbour minus higher-index neighbour) * 0.5 /
            // lambda, the negated central difference scaled by this fixed 0.4 rather than the grid
            // spacing; e.g. scalars 0.9 and 0.5 on either side give 0.5 * 0.4 / 0.4 = 0.5.
            float lambda = 0.4f;

            for (int x = 1; x < xdim - 1; x++)
            {
                for (int y = 1; y < ydim - 1; y++)
                {
                    for (int z = 1; z < zdim - 1; z++)
                    {
                        int index = getVind(x, y, z);
				        int v_left  = getVind(x-1, y, z);
				        int v_right = getVind(x+1, y, z);
				        int v_up    = getVind(x, y-1, z);
				        int v_down  = getVind(x, y+1, z);
				        int v_front = getVind(x, y, z-1);
				        int v_back  = getVind(x, y, z+1);


                        // Each neighbour's scalar sits at offset + neighbour*4 + 3, and the result
                        // fills slots 0 to 2 of this point's four.
                        vertices[offset + index*4] = 0.5f * (vertices[offset + v_left*4+3] - vertices[offset + v_right*4+3]) / lambda;
                        vertices[offset + index*4+1] = 0.5f * (vertices[offset + v_up*4+3] - vertices[offset + v_down*4+3]) / lambda;
                        vertices[offset + index*4+2] = 0.5f * (vertices[offset + v_front*4+3] - vertices[offset + v_back*4+3]) / lambda;
                    }
                }
            }
        }

        /// <summary>
        /// Emits three index pairs, each joining one of v1, v2, v3 to v4.
        /// </summary>
        void AddTetrahedonAdjacency(ushort v1, ushort v2, ushort v3, ushort v4, List<ushort> indices)
        {
            indices.Add(v1);
            indices.Add(v4);

            indices.Add(v2);
            indices.Add(v4);

            indices.Add(v3);
            indices.Add(v4);
        }

        /// <summary>
        /// Emits the four corners unchanged, so under LinesAdjacency each group of four indices
        /// reaches the geometry shader as one primitive.
        /// </summary>
        void AddTetrahedonQuad(ushort v1, ushort v2, ushort v3, ushort v4, List<ushort> indices)
        {
            indices.Add(v1);
            indices.Add(v2);
            indices.Add(v3);
            indices.Add(v4);
        }

        /// <summary>
        /// Emits the four faces as twelve indices, three per triangle.
        /// </summary>
        void AddTetrahedon(ushort v1, ushort v2, ushort v3, ushort v4, List<ushort> indices)
        {
            indices.Add(v1);
            indices.Add(v2);
            indices.Add(v3);
                        
            indices.Add(v3);
            indices.Add(v2);
            indices.Add(v4);

            indices.Add(v1);
            indices.Add(v4);
            indices.Add(v2);

            indices.Add(v1);
            indices.Add(v3);
            indices.Add(v4);
        }

        /// <summary>
        /// Indices are cast to ushort, so the grid can hold at most 65536 points; e.g. 40x40x40 =
        /// 64000 fits.
        /// </summary>
        public void TetrahedeIt()
        {
            List<ushort> indices = new List<ushort>();
            
            List<ushort> tetr_indices = new List<ushort>();
            ushort[] v = new ushort[8];

            // tetrahedonize !
            for (int x = 0; x < xdim - 1; x++)
                for (int y = 0; y < ydim - 1; y++)
                    for (int z = 0; z < zdim - 1; z++)
                    {
                        // v[0] to v[3] walk around the cell's face at z, and v[4] to v[7] repeat
                        // them at z+1.
                        v[0] = (ushort)getVind(x, y, z);
                        v[1] = (ushort)getVind(x+1, y, z);
                        v[2] = (ushort)getVind(x+1, y+1, z);
                        v[3] = (ushort)getVind(x, y+1, z);
                        v[4] = (ushort)getVind(x, y, z+1);
                        v[5] = (ushort)getVind(x+1, y, z+1);
                        v[6] = (ushort)getVind(x+1, y+1, z+1);
                        v[7] = (ushort)getVind(x, y+1, z+1);

                        
                        // Six tetrahedra of four indices each give 24 indices per cell, and
                        // (xdim-1)*(ydim-1)*(zdim-1)*24 in total.
                        AddTetrahedonQuad(v[0], v[2], v[3], v[7], indices);
                        AddTetrahedonQuad(v[0], v[2], v[6], v[7], indices);
                        AddTetrahedonQuad(v[0], v[4], v[6], v[7], indices);
                        AddTetrahedonQuad(v[0], v[6], v[1], v[2], indices);
                        AddTetrahedonQuad(v[0], v[6], v[1], v[4], indices);
                        AddTetrahedonQuad(v[5], v[6], v[1], v[4], indices);
                    }

            vbo_tetr = new VertexBufferObjectAttrib("V3C4", BufferUsageHint.DynamicDraw);
            vbo_tetr.BufferMeshData(vertices, indices.ToArray());

            // GetAttribLocations below reads locations from this linked program while it is in
            // use.
            shader.Link();
            GLError.Query("-7");

            shader.Use();
            GLError.Query("-8");

            shader.SetUniform("isovalue", isovalue);
            vbo_tetr.GetAttribLocations(shader);

            shader.DontUse();
        }

        /// <summary>
        /// Uniform values stay on the program after DontUse, so this only needs calling after
        /// IsoValue, LightPos or Color change, and only once TetrahedeIt has linked the shader.
        /// </summary>
        public void Update()
        {
            
            shader.Use();
            shader.SetUniform("isovalue", isovalue);
            

            shader.SetUniform("lightPosition", light_pos);

            shader.SetUniform("incolor", color);

            shader.DontUse();
            
        }

        public void Render()
        {
			GLError.Query("0");

			GL.Disable(EnableCap.Blend);

			GLError.Query("1");

			Matrix4 modelview, projection;

			GLError.Query("2");

			// The fixed-function matrices set by the caller are read back and handed to the shader
			// on every call.
			GL.GetFloat(GetPName.ModelviewMatrix, out modelview);
			GL.GetFloat(GetPName.ProjectionMatrix, out projection);
            
            shader.Use();
			shader.SetUniform("modelview", modelview);
			shader.SetUniform("projection", projection);

            GLError.Query("4");

			// Every four indices form one lines-adjacency primitive, i.e. one tetrahedron.
			vbo_tetr.Render(BeginMode.LinesAdjacency);
            GLError.Query("5");
            
            shader.DontUse();
        }

    }
}
