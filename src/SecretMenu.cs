/// <summary>
/// While LeftControl, U and F1 are all held, runs action once. canPerformAction then blocks repeats
/// until the enumerator handed to Jalvirel.Task clears it after a one-second wait.
/// </summary>
public class SecretMenu : UnityEngine.MonoBehaviour
{
    public Jalvirel.JalvirelStandaloneAction action;
    private bool canPerformAction = true;
    void Update()
    {
        if (canPerformAction && UnityEngine.Input.GetKey(UnityEngine.KeyCode.LeftControl) && UnityEngine.Input.GetKey(UnityEngine.KeyCode.U) && UnityEngine.Input.GetKey(UnityEngine.KeyCode.F1))
        {
            canPerformAction = false;
            new Jalvirel.Task(PerformAction());
        }
    }
    System.Collections.IEnumerator PerformAction()
    {
        action.PerformAction();
        yield return new UnityEngine.WaitForSeconds(1f);
        canPerformAction = true;
    }
}
