/// <summary>
/// Empty MonoBehaviour with no fields or methods of its own.
/// </summary>
public class MSUserListStub : UnityEngine.MonoBehaviour
{
}
