/*
 * Each frame, the cube's emission and Light colour are set to the inverse of the main cube's glow,
 * nudged 10% toward white. That colour is scaled by a squared sine pulse whose speed and phase are
 * random per cube.
 */
using UnityEngine;

public class SENBDLGlowingOrbitingCube : MonoBehaviour
{
	private float pulseSpeed;
	private float phase;

	private Vector3 Vec3(float x)
	{
		return new Vector3(x, x, x);
	}

	// Use this for initialization
	void Start()
	{
		transform.localScale = Vec3(1.5f);
		pulseSpeed = Random.Range(4f, 8f);
		phase = Random.Range(0f, 6.28318548f);
	}
	
	// Update is called once per frame
	void Update()
	{
		Color inverted = SENBDLGlobal.mainCube.glowColor;
		inverted.r = 1f - inverted.r;
		inverted.g = 1f - inverted.g;
		inverted.b = 1f - inverted.b;

		Color flatCol = Color.Lerp(inverted, Color.white, 0.1f);

		// The sine term is remapped to 0.02..1 before squaring, so brightness ranges over
		// 0.0004..1 and never reaches exactly zero.
		Color col = flatCol * Mathf.Pow(Mathf.Sin(Time.time * pulseSpeed + phase) * 0.49f + 0.51f, 2);

		GetComponent<Renderer>().material.SetColor("_EmissionColor", col);
		GetComponent<Light>().color = col;
	}
}
