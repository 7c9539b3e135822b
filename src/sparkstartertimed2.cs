/*
 * Loops forever, flashing sparky on at 5 s and then showing it for 5 s out of every 15 s.
 */
using UnityEngine;
using System.Collections;

public class sparkstartertimed2 : MonoBehaviour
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
            yield return new WaitForSeconds(5f);
            sparky.gameObject.SetActive(true);
            // The zero wait turns sparky off right after it is turned on. From 15 s onward, the on
            // at the end of the loop lasts through the next 5 s wait, then 10 s off.
            yield return new WaitForSeconds(0f);
            sparky.gameObject.SetActive(false);
            yield return new WaitForSeconds(10);
            sparky.gameObject.SetActive(true);
        }
    }

}
