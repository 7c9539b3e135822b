/*
 * Contract for an input module with a single Setup entry point.
 */
namespace Jalvirel
{
    public interface IInputModule
    {
        void Setup();
    }
}
