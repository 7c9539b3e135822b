/*
 * Drives a video sequence on top of a main tour, using each Animator's layer-0 state name to tell
 * whether it is running. StartVideoSequence only plays the video action sequence when both
 * animators are idle. While the video runs, Update cancels it on Space or Escape, or when the
 * player walks too far from the screen. It also pauses and resumes it depending on where the
 * camera points. Pressing V shows or hides VideoStuffRoot at any time.
 */
using UnityEngine;
using Jalvirel;

namespace Briralio
{
    public class VideoController : MonoBehaviour
    {
        public Animator MainTourAnimationSequence;
        public Animator VideoAnimationSequence;
        public JalvirelActionSequence VideoActionSequence;
        public MovieTexture Video;
        public AudioSource VideoAudioSource;
        public GameObject VideoStuffRoot;
        public Transform VideoScreen;
        public float PlayerDistanceToCancelVideo = 10;

        public JalvirelActionSequence PauseActionSequence;
        private bool isPaused =false;



        void Update()
        {


            //if video running and throw player off (a) or distance travelled by player (b)
            bool escapeKeyPressed = Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Escape);
            // A cancel does not return early, so the pause checks below still run in the same
            // frame.
            if (VideoSequenceIsPlaying)
            {
                if (escapeKeyPressed)
                {
                    CancelVideoSequence();
                }
                else if (Vector3.Distance(JalvirelPlayerManager.Player.transform.position, VideoScreen.position) > PlayerDistanceToCancelVideo)
                {
                    CancelVideoSequence();
                }


                // This is 0 when the camera looks straight at the screen and 180 when the screen
                // is directly behind it.
                float angle = Vector3.Angle(JalvirelPlayerManager.MainCameraTrans.forward, (VideoScreen.position - JalvirelPlayerManager.MainCameraTrans.position));


                // Pausing happens above 90 degrees and resuming below 30, so turning between those
                // angles changes nothing and the state cannot flicker around one threshold. The
                // same PauseActionSequence.Play() call is issued on both transitions.
                if (!isPaused && angle > 90)
                {
                    isPaused = true;
                    PauseActionSequence.Play();
				// video pause/play control
                }
          

				    if (isPaused && angle <30)
				    {
					    Debug.Log ("Unpausing");
					    isPaused = false;
					    PauseActionSequence.Play();
                }

            }  

            if(Input.GetKeyDown(KeyCode.V))
            {
                VideoStuffRoot.SetActive(!VideoStuffRoot.activeSelf);
            }

        }

        public void StartVideoSequence()
        {
            // This keeps the video from starting while it or the main tour is already away from
            // its idle state.
            if (VideoSequenceIsPlaying || MainAnimationSequenceIsPlaying)
                return;

            VideoActionSequence.Play();
        }

        /// <summary>
        /// This depends on the exact Animator state name, so renaming "Base State" makes the video
        /// always count as playing.
        /// </summary>
        bool VideoSequenceIsPlaying
        {
            get { return !VideoAnimationSequence.GetCurrentAnimatorStateInfo(0).IsName("Base State"); }
        }

        bool MainAnimationSequenceIsPlaying
        {
            get { return !MainTourAnimationSequence.GetCurrentAnimatorStateInfo(0).IsName("Waiting at Beginning"); }
        }

        public void CancelVideoSequence()
        {
            // The steps run in this order: stop the sequence, reset the animator, stop the movie,
            // then replay the action sequence from entry 2.
            VideoActionSequence.Stop();
            VideoAnimationSequence.SetTrigger("Reset");
            Video.Stop();
            VideoActionSequence.PlayFromEntry(2);
        }


    }
}
