/*
 * Each frame, while the section object's Animation is playing and this object's AudioSource is
 * silent, it restarts this object's own Animation. Start caches section's Animation, so section
 * must be assigned before Start runs.
 */
using UnityEngine;

public class Audio_Animation : MonoBehaviour
{
    public GameObject section;
    public AudioClip[] AudioArray;
    private Animation anim;


    // Use this for initialization
    void Start()
    {

        anim = section.GetComponent<Animation>();
    }

    // Update is called once per frame
    void Update()
    {
        if (anim.isPlaying && (!GetComponent<AudioSource>().isPlaying))
        {
            GetComponent<Animation>().Play();
        }
    }

    void playsfx()
    {
        GetComponent<AudioSource>().Play();
    }
}
