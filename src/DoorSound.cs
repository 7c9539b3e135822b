/*
 * Plays the assigned clip once whenever any collider enters the trigger.
 */
using UnityEngine;

public class DoorSound : MonoBehaviour
{
    public AudioClip slidingdoor2;

    void OnTriggerEnter(Collider other)
    {
        GetComponent<AudioSource>().PlayOneShot(slidingdoor2, 1F);
    }
}
