/*
 * Each frame, sets the volume by sampling the source's custom rolloff curve at the camera's
 * distance over maxDistance, scaled by volumeMultiplier.
 */
using UnityEngine;

class MovieAudioRolloffForcer : MonoBehaviour {

    public AudioSource audioSource;
    public float volumeMultiplier = 1f;

	// Updates volume based on distance
	void Update ()
    {
        Vector3 playerPosition = Camera.main.transform.position;
        float distance = Vector3.Distance(transform.position, playerPosition);
        AnimationCurve logarithmicRolloff = audioSource.GetCustomCurve(AudioSourceCurveType.CustomRolloff);
        // At 25 units with maxDistance 50, the curve is sampled at 0.5.
        audioSource.volume = volumeMultiplier * logarithmicRolloff.Evaluate(distance / audioSource.maxDistance);
    }
}
