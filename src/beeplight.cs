/*
 * Activates the beeper and light objects, then deactivates both after 42.5 seconds, whenever the
 * beepLight coroutine is run.
 */
using UnityEngine;
using System.Collections;

public class beeplight : MonoBehaviour {
	public GameObject beeper;
	public GameObject light;

	// Use this for initialization
	void Start () {

	}

	private IEnumerator beepLight()  {
		beeper.gameObject.SetActive(true);
		light.gameObject.SetActive(true);

		yield return new WaitForSeconds(42.5f);
		beeper.gameObject.SetActive(false);
		light.gameObject.SetActive(false);
	}
}
