/*
 * Loops forever, switching sparky on and off on a fixed, uneven 29.916 s cycle.
 */
using UnityEngine;
using System.Collections;

public class sparkstartertimed : MonoBehaviour
{
    public GameObject sparky;
    // Use this for initialization
    void Start()
    {
        StartCoroutine(makesparks());

    }
    public IEnumerator makesparks()
    {
        while (true)
        {
            // Across loops, this 4.5 s wait joins the trailing 3.994 s wait into 8.494 s off.
            // After that come 8 s on, 4.586 s off and 8.836 s on.
            yield return new WaitForSeconds(4.5f);
            sparky.gameObject.SetActive(true);
            yield return new WaitForSeconds(8f);
            sparky.gameObject.SetActive(false);
            yield return new WaitForSeconds(4.586f);
            sparky.gameObject.SetActive(true);
            yield return new WaitForSeconds(8.836f);
            sparky.gameObject.SetActive(false);
            yield return new WaitForSeconds(3.994f);
        }
    }

}
