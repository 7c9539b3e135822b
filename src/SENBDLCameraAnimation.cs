/*
 * Moves the camera around the origin along a rotation axis picked at random in Start, turning 25
 * degrees per second about it, and keeps the camera facing the origin.
 */
using UnityEngine;

public class SENBDLCameraAnimation : MonoBehaviour {

	private Vector3 randomRotation;
	private Vector3 randomModRotation;

	// Use this for initialization
	void Start () {
		randomRotation = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f));
		randomRotation = Vector3.Normalize(randomRotation);

		randomModRotation = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f));
		randomModRotation = Vector3.Normalize(randomModRotation);
	}

	// Update is called once per frame
	void Update () {
		// The distance swings between 15 and 50 with a 30 s period. At t=0 the cosine term is 1,
		// giving 15+35=50, and at t=15 it is 0, giving 15.
		float totalLength = 15f + Mathf.Pow((Mathf.Cos(Time.time * Mathf.PI / 15f) * 0.5f + 0.5f), 3f) * 35f;

		Vector3 pos = Quaternion.Euler(randomRotation * Time.time * 25f) * (Vector3.up * totalLength);

		transform.position = pos;
		transform.LookAt(Vector3.zero);
	}
}
