using UnityEngine;

public class sparkstarter : MonoBehaviour
{
    public GameObject sparks;

    /// <summary>
    /// Any collider entering shows sparks, and any collider exiting hides them, even if another is
    /// still inside.
    /// </summary>
    void OnTriggerEnter(Collider tank)
    {
        Debug.Log("collding");
        sparks.gameObject.SetActive(true);
    }
    void OnTriggerExit(Collider tank)
    {

        sparks.gameObject.SetActive(false);
    }

}
