/*
 * Each frame, nudges the light's intensity by a random step and clamps it between minIntensity and
 * maxIntensity.
 */
using UnityEngine;

[RequireComponent(typeof(Light))]
public class SimpleLightFlicker : MonoBehaviour {

    public float minIntensity = 0f;
    public float maxIntensity = 1f;
    public float flickerChangeSpeed = 1f; //Pct per second

	// Update is called once per frame
	void Update ()
    {
        Light light = GetComponent<Light>();
        float halfFluctuationRange = ((this.maxIntensity - this.minIntensity) / 2f);

        // With min 0, max 1 and speed 1 at 60 fps, each step is at most 0.5 × 1/60 ≈ 0.0083 either
        // way.
        float pctChangeRange = halfFluctuationRange * Time.deltaTime * this.flickerChangeSpeed;
        float changeAmount = Random.Range(-pctChangeRange, pctChangeRange);

        light.intensity = Mathf.Clamp(light.intensity + changeAmount, minIntensity, maxIntensity);
    }
}
