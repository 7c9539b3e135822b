/// <summary>
/// Polls the keyboard every frame and asks MSNetwork to step the avatar index up or down on the
/// frame a configured key goes down. Both keys can act in the same frame.
/// </summary>
public class AvatarTestSelector : UnityEngine.MonoBehaviour
{
    public UnityEngine.KeyCode decrementAvatar = UnityEngine.KeyCode.Keypad4;
    public UnityEngine.KeyCode incrementAvatar = UnityEngine.KeyCode.Keypad6;

    void Update()
    {
        if (UnityEngine.Input.GetKeyDown(incrementAvatar))
        {
            MSNetwork.IncrementAvatarIndex();
        }

        if (UnityEngine.Input.GetKeyDown(decrementAvatar))
        {
            MSNetwork.DecrementAvatarIndex();
        }
    }
}
