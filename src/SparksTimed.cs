/*
 * On Start, runs a coroutine that activates the same sparks object after each of three successive
 * delays; once the object is active, the later calls change nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SparksTimed : MonoBehaviour
{
    public GameObject sparkstimed;
    public float delay1;
    public float delay2;
    public float delay3;

	// Use this for initialization
	void Start () {
        StartCoroutine(timedsparks());	
	}
	
	public IEnumerator timedsparks ()
    {
        // The delays add up, so with 1, 2 and 3 the calls happen at 1, 3 and 6 seconds.
        yield return new WaitForSeconds(delay1);
        sparkstimed.gameObject.SetActive(true);
        yield return new WaitForSeconds(delay2);
        sparkstimed.gameObject.SetActive(true);
        yield return new WaitForSeconds(delay3);
        sparkstimed.gameObject.SetActive(true);
        yield return new WaitForSeconds(delay1);
    }
}
