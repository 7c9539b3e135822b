namespace Jalvirel
{
    /// <summary>
    /// Marks Jalvirel components, including those that cannot derive from JalvirelComponent
    /// (JalvirelUIButton derives from Button).
    /// </summary>
    public interface IJalvirelComponent
    {
    }
}
