namespace Jalvirel.Rendering
{
    /// <summary>
    /// Order numbers for ImprovedEvent listeners, which run from the lowest number up.
    /// </summary>
    public static class RenderPriority
    {
        /// <summary>
        /// Runs before every listener registered with an ordinary order number.
        /// </summary>
        public const int Immediate = int.MinValue;
    }
}
