namespace Jalvirel
{
    /// <summary>
    /// Marks the scene's core manager objects (scene, input, player, serialization and the like).
    /// </summary>
    public interface ICoreSystem
    {
    }
}
