/// <summary>
/// On Start, runs a coroutine that loads the JalvirelCreator scene in Single mode. Each frame it
/// fills progressBar with the progress divided by 0.9, since Unity holds progress at 0.9 until
/// activation. For example, 0.45 fills half the bar.
/// </summary>
public class LoadSceneAdditive : UnityEngine.MonoBehaviour
{
    public UnityEngine.UI.Image progressBar;

    void Start()
    {
        StartCoroutine(LoadAsync());

    }

    System.Collections.IEnumerator LoadAsync()

    {
        UnityEngine.AsyncOperation operation = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("JalvirelCreator", UnityEngine.SceneManagement.LoadSceneMode.Single);

        while (!operation.isDone)
        {
            float progress = UnityEngine.Mathf.Clamp01(operation.progress / .9f);
            progressBar.fillAmount = progress;
            yield return operation.isDone;
        }

    }

}
