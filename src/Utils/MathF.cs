namespace Extension
{
    /// <summary>
    /// Imported with "using static" by the VBO and metaball code; none of its members is called yet.
    /// </summary>
    public static class MathF
    {
    }
}
