/*
 * Saves an Animator's state when the component is disabled and restores it when the component is
 * enabled again. OnDisable records each layer's current state and normalized time, and writes each
 * parameter's live value into the default fields of the parameter objects it keeps. OnEnable
 * restores these values only after at least one disable.
 */
using UnityEngine;

namespace Jalvirel
{
    /// <summary>
    /// This is useful for animators that only exist for a short amount of time or are switched from/to. When they are enabled, the parameter and state privies will be saved and restored.
    /// This is useful for things like text animations that only play for a short amount of time at the beginning.
    /// </summary>
    public class StatefulAnimator : JalvirelComponent
    {
        private Animator animator;
        private bool hasBeenDisabled;
        private AnimatorStateInfo[] stateInfo;
        private AnimatorControllerParameter[] parameters;

        /// <summary>
        /// The Animator is looked up once here and used by both OnEnable and OnDisable, so it has
        /// to be on the same GameObject.
        /// </summary>
        void Awake()
        {
            animator = GetComponent<Animator>();
        }

        void OnEnable()
        {
            // This is false on the first enable, so a new object keeps its controller's own
            // defaults. The parameters and stateInfo fields are only filled by OnDisable.
            if (hasBeenDisabled)
            {
                foreach (var animParam in parameters)
                {
                    switch (animParam.type)
                    {
                        case AnimatorControllerParameterType.Bool:
                            animator.SetBool(animParam.nameHash, animParam.defaultBool);
                            break;
                        case AnimatorControllerParameterType.Float:
                            animator.SetFloat(animParam.nameHash, animParam.defaultFloat);
                            break;
                        case AnimatorControllerParameterType.Int:
                            animator.SetInteger(animParam.nameHash, animParam.defaultInt);
                            break;
                        case AnimatorControllerParameterType.Trigger:
                            // Triggers are stored as a bool, so a trigger that was set but not yet
                            // used at disable time is set again, and any other trigger is cleared.
                            if (animParam.defaultBool)
                            {
                                animator.SetTrigger(animParam.nameHash);
                            }
                            else
                            {
                                animator.ResetTrigger(animParam.nameHash);
                            }
                            break;
                    }
                }

                // Parameters are restored first, then each layer i restarts in its saved state at
                // the saved normalizedTime. For example, a layer disabled halfway through a clip
                // resumes at 0.5.
                for (int i = 0; i < stateInfo.Length; i++)
                {
                    animator.Play(stateInfo[i].fullPathHash, i, stateInfo[i].normalizedTime);
                }
            }
        }

        void LateUpdate()
        {

        }

        void OnDisable()
        {

            hasBeenDisabled = true;

            stateInfo = new AnimatorStateInfo[animator.layerCount];
            
            for (int i = 0; i < animator.layerCount; i++)
            {
                stateInfo[i] = animator.GetCurrentAnimatorStateInfo(i);
            }

            // The defaultBool, defaultFloat and defaultInt fields of these parameter objects hold
            // the current values, and OnEnable reads them back from this array.
            parameters = animator.parameters;
            foreach (var animParam in parameters)
            {
                switch (animParam.type)
                {
                    case AnimatorControllerParameterType.Bool:
                        animParam.defaultBool = animator.GetBool(animParam.nameHash);
                        break;
                    case AnimatorControllerParameterType.Float:
                        animParam.defaultFloat = animator.GetFloat(animParam.nameHash);
                        break;
                    case AnimatorControllerParameterType.Int:
                        animParam.defaultInt = animator.GetInteger(animParam.nameHash);
                        break;
                    case AnimatorControllerParameterType.Trigger:
                        animParam.defaultBool = animator.GetBool(animParam.nameHash);
                        break;
                }
            }
        }
    }
}
