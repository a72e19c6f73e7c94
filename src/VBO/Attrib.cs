namespace VBO
{
    /// <summary>
    /// Describes one vertex attribute. Only Location can change after construction; Name and Dim
    /// are fixed by the constructor.
    /// </summary>
    public class Attrib
    {
        int location;
        string name;
        int dim;

        /// <summary>
        /// Gets or sets the location.
        /// </summary>
        /// <value>The location.</value>
        public int Location
        {
            get { return this.location; }
            set { this.location = value; }
        }

        /// <summary>
        /// Values are stored as given, with no checks on range, null or dimension.
        /// </summary>
        public Attrib(int location, string name, int dim)
        {
            this.location = location;
            this.name = name;
            this.dim = dim;
        }

        /// <summary>
        /// Gets the dimesionality
        /// </summary>
        /// <value>The dimension</value>
        public int Dim
        {
            get { return this.dim; }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return this.name; }
        }
    }
}
