/*
 * Holds a fixed-function lighting material and applies it to both polygon faces. Each of the four
 * properties has a Use flag, and the constructors turn on only the flags for the values they
 * receive. SetMaterial sends just the enabled properties to GL.Material, so disabled ones leave
 * the current GL material values unchanged.
 */
using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace Utils
{
    public class Material
    {
        private Vector4 m_ambient;
        private bool use_ambient;
        private Vector4 m_diffuse;
        private bool use_diffuse;
        private Vector4 m_specular;
        private bool use_specular;
        private float shininess;
        private bool use_shininess;


        public Vector4 Ambient
        {
            set { m_ambient = value; }
            get { return m_ambient; }
        }

        public bool UseAmbient
        {
            set { use_ambient = value; }
            get { return use_ambient; }
        }
        public Vector4 Diffuse
        {
            set { m_diffuse = value; }
            get { return m_diffuse; }
        }
        public bool UseDiffuse
        {
            set { use_diffuse = value; }
            get { return use_diffuse; }
        }
        public Vector4 Specular
        {
            set { m_specular = value; }
            get { return m_specular; }
        }

        public bool UseSpecular
        {
            set { use_specular = value; }
            get { return use_specular; }
        }
        public float Shininess
        {
            set { shininess = value; }
            get { return shininess; }
        }
        public bool UseShininess{
            set{use_shininess = value;}
            get{return use_shininess;}
        }

        /// <summary>
        /// All four properties are enabled.
        /// </summary>
        public Material(Vector4 ambient, Vector4 diffuse, Vector4 specular, float shininess)
        {
            this.m_ambient = ambient;
            this.m_diffuse = diffuse;
            this.m_specular = specular;
            this.shininess = shininess;
            use_ambient = true;
            use_diffuse = true;
            use_specular = true;
            use_shininess = true;
        }

        /// <summary>
        /// Shininess stays 0 and is disabled, so SetMaterial never sends it unless UseShininess is
        /// set later.
        /// </summary>
        public Material(Vector4 ambient, Vector4 diffuse, Vector4 specular)
        {
            this.m_ambient = ambient;
            this.m_diffuse = diffuse;
            this.m_specular = specular;
            use_ambient = true;
            use_diffuse = true;
            use_specular = true;
            use_shininess = false;
        }

        /// <summary>
        /// Specular and shininess keep their zero defaults with their flags off. Turning
        /// UseSpecular on without setting Specular sends a zero, black specular color.
        /// </summary>
        public Material(Vector4 ambient, Vector4 diffuse)
        {
            this.m_ambient = ambient;
            this.m_diffuse = diffuse;
            use_ambient = true;
            use_diffuse = true;
            use_specular = false;
            use_shininess = false;
        }
        
        /// <summary>
        /// Needs a current GL context. Call it before drawing the geometry it should affect, since
        /// GL keeps the values until they are replaced.
        /// </summary>
        public void SetMaterial()
        {
            if (use_diffuse == true)
                GL.Material(MaterialFace.FrontAndBack, MaterialParameter.Diffuse, m_diffuse);
            if (use_ambient == true)
                GL.Material(MaterialFace.FrontAndBack, MaterialParameter.Ambient, m_ambient);
            if (use_shininess == true)
                GL.Material(MaterialFace.FrontAndBack, MaterialParameter.Shininess, shininess);
            if (use_specular == true)
                GL.Material(MaterialFace.FrontAndBack, MaterialParameter.Specular, m_specular);
        }
    }
}
