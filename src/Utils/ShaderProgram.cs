/*
 * Wraps one GLSL program object. The constructor creates the program. LoadFromFile or
 * LoadFromString compiles a source and attaches it in its stage's slot. Link links the program and
 * then deletes the attached shader objects. Use, DontUse and the SetUniform overloads then work
 * with the linked program. Attribute bindings and geometry parameters must be set before Link to
 * take effect, and uniforms go to the program that is currently in use.
 */
using System;
using System.Collections.Generic;
using OpenTK.Graphics.OpenGL;
using OpenTK;
using System.IO;

namespace Utils
{
    public class ShaderProgram
    {
        /// <summary>
        /// Maps each stage to an index in shaders, so at most one shader handle per stage is
        /// tracked.
        /// </summary>
        Dictionary<ShaderType, int> st_conv;
        int[] shaders;

        private int program;
        private string filename;
        private int fragment;
        private int vertex;
        private int geometry;
        private bool is_linked = false;
        private bool is_compiled = false;

        public int Program
        {
            get { return program; }
        }

        public ShaderProgram()
        {
            st_conv = new Dictionary<ShaderType, int>();
            st_conv.Add(ShaderType.FragmentShader, 0);
            st_conv.Add(ShaderType.VertexShader, 1);
            st_conv.Add(ShaderType.GeometryShader, 2);
            shaders = new int[st_conv.Count];
            program = GL.CreateProgram();
        }

        public int GetAttribLocation(string name)
        {
            int loc = GL.GetAttribLocation(program, name);
            return loc;
        }

        /// <summary>
        /// GL reads these geometry-shader parameters at link time, so call this before Link.
        /// </summary>
        public void GeometryParams(int input, int output, int maxvert)
        {
            GL.ProgramParameter(program, Version32.GeometryInputType, input);
            GL.ProgramParameter(program, Version32.GeometryOutputType, output);
            GL.ProgramParameter(program, Version32.GeometryVerticesOut, maxvert);
        }

        /// <summary>
        /// A missing file returns silently with nothing attached, and filename keeps the path.
        /// Other I/O exceptions propagate, and filename is cleared only after a successful load.
        /// </summary>
        public void LoadFromFile(string fn, ShaderType type)
        {
            String source = "";
            filename = fn;
            try
            {
                source = File.ReadAllText(fn);
            }
            catch (FileNotFoundException)
            {
                return;
            }
            
            LoadFromString(source, type);
            filename = "";
        }
        public void LoadFromString(string source, ShaderType type)
        {
            shaders[st_conv[type]] = GL.CreateShader(type);
            // The source gets a trailing NUL before compiling.
            compileShader(source + '\0', type, shaders[st_conv[type]]);
            GL.AttachShader(program, shaders[st_conv[type]]);
        }

        public void Link()
        {
            // is_compiled turns true once any stage compiles, so one failing stage can still reach
            // LinkProgram. The link status check then stops it.
            if (is_compiled == true)
            {
                if (this.program != 0)
                {
                    GL.LinkProgram(this.program);
                    int status;
                    GL.GetProgram(this.program, ProgramParameter.LinkStatus, out status);
                    // On failure is_linked stays false and the shader objects are kept.
                    if (status == 0)
                    {
                        return;
                    }
                    is_linked = true;
                    // Deleting after a link only flags the shader objects. GL frees them once they
                    // are detached or the program is deleted, and the linked program keeps
                    // working.
                    for (int a = 0; a < shaders.Length; a++)
                    {
                        if (shaders[a] != 0)
                            GL.DeleteShader(shaders[a]);
                    }
                }
            }
        }

        public void Use()
        {
            if (this.program != 0)
                GL.UseProgram(this.program);
        }

        public void DontUse()
        {
            if (this.program != 0)
                GL.UseProgram(0);
        }

        /// <summary>
        /// glUniform writes to the program in use, so call Use first. An unknown name gives
        /// location -1, which GL ignores.
        /// </summary>
        public void SetUniform(string name, int val)
        {
            int loc = GL.GetUniformLocation(this.Program, name);

            GL.Uniform1(loc, val);
        }

        public void SetUniform(string name, float val)
        {
            int loc = GL.GetUniformLocation(this.Program, name);

            GL.Uniform1(loc, val);
        }

        public void SetUniform(string name, Vector3 val)
        {
            int loc = GL.GetUniformLocation(this.Program, name);
            GL.Uniform3(loc, ref val);
        }

        public void SetUniform(string name, Vector4 val)
        {
            int loc = GL.GetUniformLocation(this.Program, name);
            GL.Uniform4(loc, ref val);
        }

        /// <summary>
        /// Takes effect at the next Link.
        /// </summary>
        public void SetAttribLocation(string name, int pos)
        {
            GL.BindAttribLocation(program, pos, name);
        }

        public void SetUniform(string name, Matrix4 val)
        {
            int loc = GL.GetUniformLocation(this.Program, name);

            GL.UniformMatrix4(loc, false, ref val);
        }

        public void Delete()
        {
            if (this.program != 0)
                GL.DeleteProgram(this.program);
        }

        private void compileShader(string source, ShaderType type, int shader)
        {
            GL.ShaderSource(shader, source);
            GL.CompileShader(shader);
            string log;
            GL.GetShaderInfoLog(shader, out log);
            int shadercompilestatus;
            GL.GetShader(shader, ShaderParameter.CompileStatus, out shadercompilestatus);
            // 1 is GL_TRUE. A failed compile leaves is_compiled as it was.
            if (shadercompilestatus == 1)
                is_compiled = true;
        }
    }
}
