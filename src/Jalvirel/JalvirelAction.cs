/*
 * Defines one configurable action and the settings for each kind of work it can do: driving an
 * Animator, invoking listeners, creating or destroying objects, jumping the player, toggling
 * canvases, changing transforms, playing audio or video, loading a scene, swapping alternates and
 * toggling objects. JalvirelAction keeps one settings object per kind as a serialized field and
 * picks the active one through an ActionDataGetter. It stores the chosen kind's name as a string
 * so the choice can be rebuilt after deserialization. PerformAction stores the caller's completion
 * callback, runs the chosen settings object with OnActionFinished, and OnActionFinished forwards
 * to the stored callback and then clears it. Several kinds record the changes they make through
 * the serialization utilities or the scene manager, and report their targets' current state
 * through GetCurrentStateOfAllTargets.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Reflection;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.Serialization;
using Jalvirel.Serialization;
using Jalvirel;

namespace Jalvirel
{
    /// <summary>
    /// Every kind's settings object lives in its own field and is created with the instance, so
    /// none starts as null. Only the kind named by _currentActionType is performed; the other
    /// fields keep their values and are serialized alongside it. The constructors that take a
    /// settings object replace the matching field or hand the data to ActionDataGetter.SetData.
    /// </summary>
    [Serializable]
    public class JalvirelAction
    {
        /// <summary>
        /// Private and not marked SerializeField, so Unity does not save it. After deserialization
        /// it is null until the actionDataGetter property rebuilds it from this instance.
        /// </summary>
        private ActionDataGetter _actionDataGetter;
        /// <summary>
        /// Set only by the parameterless constructor. The Animate, CreateOrDestroy, JumpToTarget,
        /// ManageCanvas, PlayAudio, PlayVideo, SceneManagement and ToggleObject constructors chain
        /// to it, and the CreateOrDestroy and SceneManagement constructors copy the result into
        /// their data's actionId.
        /// </summary>
        [SerializeField]
        private string _GUID;

        /// <summary>
        /// Holds the callback for the PerformAction call in progress. OnActionFinished passes it to
        /// DoCallback and then clears it, and Destroy also clears it, so OnActionFinished hands
        /// each stored callback over at most once.
        /// </summary>
        private GenericCallbackHolder OnActionCompleteCallback;

        /// <summary>
        /// Kept in step with _currentAction by the CurrentAction setter and, when a lookup returns
        /// a different name, by the getter. When the string is empty, the getter falls back to the
        /// tuple at index 0.
        /// </summary>
        [SerializeField]
        private string _currentActionType;        //We can't serialize the tuple itself as there isn't a good solution for serializing a type to be unserialized back into a type.  Thus, retain a string value representing the type name so we can reset the tuple on Awake.
        /// <summary>
        /// Not serialized, so it is null after deserialization until the CurrentAction getter
        /// rebuilds it from _currentActionType.
        /// </summary>
        private ActionDataTuple _currentAction;

        //Animation Action
        [FormerlySerializedAs("animationActionData")]
        public Animate animateActionData = new Animate();
        public CallMethod callMethodActionData = new CallMethod();
        public CreateOrDestroy createOrDestroyActionData = new CreateOrDestroy();

        public Empty emptyActionData = new Empty();

        public JumpToTarget jumpToTargetActionData = new JumpToTarget();

        public ManageCanvas manageCanvasActionData = new ManageCanvas();

        [FormerlySerializedAs("changeTransformActionData")]
        public MoveRotateScale moveRotateScaleActionData = new MoveRotateScale();

        public PlayAudio playAudioActionData = new PlayAudio();
        public PlayVideo playVideoActionData = new PlayVideo();
        public SceneManagement sceneManagementActionData = new SceneManagement();
        public SwapAlternates swapAlternatesActionData = new SwapAlternates();

        [FormerlySerializedAs("toggleVisibilityActionData")]
        public ToggleObject toggleObjectActionData = new ToggleObject();

        /// <summary>
        /// Creates the getter the first time it is read, bound to this action. This also covers the
        /// deserialized case, where the backing field starts as null.
        /// </summary>
        public ActionDataGetter actionDataGetter
        {
            get
            {
                if (_actionDataGetter == null)
                {
                    _actionDataGetter = new ActionDataGetter(this);
                }
                return _actionDataGetter;
            }
        }

        public string GUID
        {
            get
            {
                return _GUID;
            }
        }

        /// <summary>
        /// Unity runs this constructor when it creates the object and then overwrites _GUID with
        /// the saved value, so a saved action keeps its identifier. Objects built in code through
        /// this constructor get a new random one.
        /// </summary>
        public JalvirelAction()
        {
            _GUID = Guid.NewGuid().ToString();
        }

        public JalvirelAction(JalvirelBaseActionType actionData)
        {
            // This resolves to the generic SetCurrentAction, with T inferred from the argument's
            // declared type, which is JalvirelBaseActionType here. The tuple is therefore looked
            // up by that type, and the data goes to SetData.
            SetCurrentAction(actionData);
        }

        public JalvirelAction(Type actionType)
        {
            // This routes through the Type overload with no data, so the subclass check and
            // warning there apply.
            SetCurrentAction(actionType);
        }

        public JalvirelAction(Type actionType, JalvirelBaseActionType actionData)
        {
            SetCurrentAction(actionType, actionData);
        }

        /// <summary>
        /// Chains to this() for a new GUID, replaces the Animate field with the given data and
        /// makes Animate the current kind by type.
        /// </summary>
        public JalvirelAction(Animate data) : this()
        {
            animateActionData = data;
            SetCurrentAction(typeof(Animate));
        }

        /// <summary>
        /// T is inferred as CallMethod, so the generic overload selects the CallMethod tuple and
        /// passes the data to ActionDataGetter.SetData instead of assigning the field directly.
        /// This constructor does not chain to this().
        /// </summary>
        public JalvirelAction(CallMethod data)
        {
            SetCurrentAction(data);
        }

        /// <summary>
        /// The data's actionId is written after this() has run, so it receives this action's new
        /// GUID.
        /// </summary>
        public JalvirelAction(CreateOrDestroy data) : this()
        {
            createOrDestroyActionData = data;
            SetCurrentAction(typeof(CreateOrDestroy));
            createOrDestroyActionData.actionId = GUID;
        }

        public JalvirelAction(JumpToTarget data) : this()
        {
            jumpToTargetActionData = data;
            SetCurrentAction(typeof(JumpToTarget));
        }

        public JalvirelAction(ManageCanvas data) : this()
        {
            manageCanvasActionData = data;
            SetCurrentAction(typeof(ManageCanvas));
        }

        /// <summary>
        /// Delegates to the (Type, data) constructor, which selects MoveRotateScale and hands the
        /// data to SetData. The body then also stores the data in the field.
        /// </summary>
        public JalvirelAction(MoveRotateScale data) : this(typeof(MoveRotateScale), data)
        {
            moveRotateScaleActionData = data;
        }

        public JalvirelAction(PlayAudio data) : this()
        {
            playAudioActionData = data;
            SetCurrentAction(typeof(PlayAudio));
        }

        public JalvirelAction(PlayVideo data) : this()
        {
            playVideoActionData = data;
            SetCurrentAction(typeof(PlayVideo));
        }

        public JalvirelAction(SceneManagement data) : this()
        {
            sceneManagementActionData = data;
            SetCurrentAction(typeof(SceneManagement));
            sceneManagementActionData.actionId = GUID;
        }

        /// <summary>
        /// Selects SwapAlternates through the Type constructor with no data, then stores the data
        /// in the field.
        /// </summary>
        public JalvirelAction(SwapAlternates data) : this(typeof(SwapAlternates))
        {
            swapAlternatesActionData = data;
        }

        public JalvirelAction(ToggleObject data) : this()
        {
            toggleObjectActionData = data;
            SetCurrentAction(typeof(ToggleObject));
        }

        /// <summary>
        /// Performs the current task on the action data, executing the functionality attached to it.
        /// </summary>
        public void PerformAction()
        {
            // The cast picks the GenericCallbackHolder overload. A bare null converts to both
            // GenericCallbackHolder and GenericDelegate, so the call would be ambiguous without
            // it.
            PerformAction((GenericCallbackHolder)null);
        }

        /// <summary>
        /// Wraps the delegate in a holder so that all the work happens in the holder overload.
        /// </summary>
        public void PerformAction(GenericDelegate OnActionCompleteCallback)
        {
            var holder = new GenericCallbackHolder(OnActionCompleteCallback);
            PerformAction(holder);
        }

        /// <summary>
        /// The callback is stored before the data's PerformAction runs. That way OnActionFinished
        /// finds it even if the data reports completion before returning.
        /// </summary>
        public void PerformAction(GenericCallbackHolder OnActionCompleteCallback)
        {
            JalvirelDebug.LogVerbose("Performing '" + CurrentAction.Name + "' action");
            this.OnActionCompleteCallback = OnActionCompleteCallback;
            CurrentAction.Data.PerformAction(OnActionFinished);
        }

        /// <summary>
        /// Given to the current data as its completion callback. Clearing after the callback means
        /// a later PerformAction starts with only its own callback stored.
        /// </summary>
        protected void OnActionFinished()
        {
            GenericCallbackHolder.DoCallback(OnActionCompleteCallback);
            OnActionCompleteCallback = null;
        }

        /// <summary>
        /// Clears the pending completion callback, then tears down only the current kind's data.
        /// The other kinds' settings objects are left as they are.
        /// </summary>
        public void Destroy()
        {
            OnActionCompleteCallback = null;
            CurrentAction.Data.Destroy();
        }

        public override string ToString()
        {
            return CurrentAction.Name;
        }

        /// <summary>
        /// Rebuilds the tuple on first read. With no stored name it takes index 0. Otherwise it
        /// looks the name up, and if the returned tuple carries a different name, it rewrites
        /// _currentActionType to match. For example, a stored name that matches a tuple name leaves
        /// the string unchanged and caches that tuple.
        /// </summary>
        public ActionDataTuple CurrentAction
        {
            get
            {
                if (_currentAction == null)
                {
                    if (string.IsNullOrEmpty(_currentActionType))
                    {
                        _currentAction = actionDataGetter.GetTupleByIndex(0);
                    }
                    else
                    {
                        _currentAction = actionDataGetter.GetTupleByName(_currentActionType);
                        if (_currentAction.Name != _currentActionType)
                        {
                            _currentActionType = _currentAction.Name;
                        }
                    }
                }
                return _currentAction;
            }
            // Every SetCurrentAction overload writes through this setter rather than the field, so
            // the string name used for deserialization never drifts from the tuple. A null tuple
            // throws here when its Name is read.
            private set
            {
                _currentAction = value;
                _currentActionType = _currentAction.Name; //Because the action type can't be serialized, we keep track of the string version of it in the Unity inspector for retrieval on deserialization
            }
        }

        /// <summary>
        /// Switches to the kind at the given index and returns the resulting current tuple.
        /// EnsureActionHasData runs for the current type before the comparison, and the new type's
        /// data presence is checked separately.
        /// </summary>
        public ActionDataTuple SetCurrentAction(int index)
        {
            Type newActionDataType = actionDataGetter.GetTypeByIndex(index);

            //Make sure that the data exists on the current action
            actionDataGetter.EnsureActionHasData(CurrentAction.Type);

            //Check if the action has the data (to avoid null ref if someone deletes the data?)
            bool actionHasData = actionDataGetter.ActionHasData(newActionDataType);

            // The reassignment is skipped only when the index names the type already current and
            // its data exists. For example, if index 2 is current and has data, asking for 2 keeps
            // the cached tuple, while asking for 3 fetches tuple 3 from the getter.
            if (!(newActionDataType == CurrentAction.Type && actionHasData))
            {
                CurrentAction = actionDataGetter.GetTupleByIndex(index);
            }

            return CurrentAction;
        }

        /// <summary>
        /// Assigns the tuple with no checks beyond the setter's read of its Name.
        /// </summary>
        public void SetCurrentAction(ActionDataTuple action)
        {
            CurrentAction = action;
        }

        public void SetCurrentAction(Type actionType)
        {
            SetCurrentAction(actionType, null);
        }

        /// <summary>
        /// Only strict subclasses of JalvirelBaseActionType are accepted. IsSubclassOf is false for
        /// the base type itself, so passing it logs a warning and leaves the current kind
        /// unchanged, and a null type throws. When data is given, it is passed to SetData after the
        /// tuple has switched.
        /// </summary>
        public void SetCurrentAction(Type actionType, JalvirelBaseActionType actionData)
        {
            if (actionType.IsSubclassOf(typeof(JalvirelBaseActionType)))
            {
                CurrentAction = actionDataGetter.GetTupleByType(actionType);

                if (actionData != null)
                    actionDataGetter.SetData(actionData);
            }
            else
            {
                JalvirelDebug.LogWarning("Couldn't set the action type: " + typeof(JalvirelAction).Name + " wasn't passed a valid action type");
            }
        }


        /// <summary>
        /// There is no runtime subclass check here because the constraint enforces it at compile
        /// time. When T is inferred, it comes from the argument's declared type, not its runtime
        /// type.
        /// </summary>
        public void SetCurrentAction<T>(T actionData = null) where T : JalvirelBaseActionType
        {
            CurrentAction = actionDataGetter.GetTupleByType(typeof(T));

            if (actionData != null)
                actionDataGetter.SetData(actionData);
        }

        /// <summary>
        /// Looks up the tuple for T whether or not T is the current kind, so another kind's
        /// settings can be read. The as cast gives null if the tuple's Data is not a T.
        /// </summary>
        public T GetActionData<T>() where T : JalvirelBaseActionType
        {
            return actionDataGetter.GetTupleByType(typeof(T)).Data as T;
        }


        public Type ActionType
        {
            get
            {
                return CurrentAction.Type;
            }
        }

        /// <summary>
        /// Uses an exact type comparison, so a subclass of T does not count as T.
        /// </summary>
        public bool IsType<T>() where T : JalvirelBaseActionType
        {
            return CurrentAction.Type == typeof(T);
        }

        /// <summary>
        /// Sets or toggles parameters on an Animator component, or sets the desired layer weights.
        /// </summary>
        [ClassFormerlySerializedAs("Animation")]
        [Serializable]
        public class Animate : JalvirelBaseActionType
        {
            /// <summary>
            /// ControlPlayback starts or stops the whole animator, SetParameter writes one
            /// parameter, SetLayerWeights makes one layer fully weighted and zeroes the rest, and
            /// PlayAnimationClip jumps or cross-fades to a named state.
            /// </summary>
            public enum ActionType { ControlPlayback, SetParameter, SetLayerWeights, PlayAnimationClip }
            public Animator animator;
            public List<float> layerWeights = new List<float>();

            public ActionType actionToPerform;
            public AnimatorControllerParameterType parameterType = AnimatorControllerParameterType.Bool;

            /// <summary>
            /// For Bool parameters this is read as a ToggleType and combined with the parameter's
            /// current value by Utils.GetToggleTarget before SetBool.
            /// </summary>
            public ToggleType boolVal = ToggleType.SetOff;
            public float floatVal;
            public int intVal;

            /// <summary>
            /// Read only by ControlPlayback. A field left unset here holds Toggle, the enum's zero
            /// value.
            /// </summary>
            public ToggleType toggleType;
            public string parameterName = "Undefined";
            /// <summary>
            /// For SetLayerWeights, the layer at this index gets weight 1 and every other layer
            /// gets 0. An index outside 0 to layerCount-1 leaves all layers at 0.
            /// </summary>
            public int targetLayer;

            public string animationStateName;

            public bool crossFadeToNewAnimation;
            /// <summary>
            /// Passed to Animator.CrossFade as its transition-duration argument, and only when
            /// crossFadeToNewAnimation is set.
            /// </summary>
            public float crossFadeTime = 0.5f;

            //Returns true if the animator is enabled and speed is > 0
            private bool animatorIsPlaying(Animator animator)
            {
                // A disabled component, or a speed of 0 as set by the stop branch of
                // ControlPlayback, counts as not playing. A negative speed also counts as not
                // playing.
                return animator.enabled && animator.speed > 0;
            }

            /// <summary>
            /// Runs the serialized actionToPerform by passing no override.
            /// </summary>
            public override void PerformAction()
            {
                PerformAction(null);
            }

            /// <summary>
            /// The optional override lets a caller run another ActionType with the same settings
            /// without changing actionToPerform.
            /// </summary>
            public void PerformAction(ActionType? overriddenActionToPerform = null)
            {
                if (animator == null)
                {
                    JalvirelDebug.LogError("Can't perform animation action: no animator is specified.");
                    return;
                }

                // This returns before the switch, so no mode is attempted on an animator whose
                // layerCount is 0.
                if (animator.layerCount == 0)
                {
                    //Strangely, a CrossFade will cause an error if the animator doesn't have a layer
                    JalvirelDebug.LogWarning("The animation action is being performed, but the animator doesn't have a state machine assigned");
                    return;
                }

                ActionType actionToPerformReal;
                if (overriddenActionToPerform != null)
                    actionToPerformReal = overriddenActionToPerform.Value;
                else
                    actionToPerformReal = actionToPerform;
                switch (actionToPerformReal)
                {
                    case ActionType.ControlPlayback:
                        // isPlaying is sampled once so both branches test the same state. With
                        // Toggle, a playing animator reaches the stop branch and a stopped one
                        // reaches the start branch.
                        bool isPlaying = animatorIsPlaying(animator);
                        if ((toggleType == ToggleType.SetOn) || ((toggleType == ToggleType.Toggle) && !isPlaying))
                        {
                            // The only way to arrive here with the animator already playing is
                            // SetOn, because Toggle enters this branch only when it is not
                            // playing. In that case a warning is logged and nothing changes.
                            if (!animatorIsPlaying(animator))
                            {
                                // Stopping leaves the component enabled at speed 0, so starting
                                // both enables it and sets speed back to 1. Any other speed set
                                // elsewhere is replaced by 1.
                                animator.enabled = true;
                                animator.speed = 1;
                            }
                            else
                            {
                                JalvirelDebug.LogWarning("Can't start the animation: appears to already be started");
                            }
                        }
                        else if ((toggleType == ToggleType.SetOff) || ((toggleType == ToggleType.Toggle) && isPlaying))
                        {
                            // Stops playback by zeroing speed rather than disabling the component.
                            // That is why the start branch above restores speed as well as
                            // enabling.
                            animator.speed = 0;
                        }
                        break;

                    case ActionType.SetParameter:
                        switch (parameterType)
                        {
                            case AnimatorControllerParameterType.Bool:
                                animator.SetBool(parameterName, Utils.GetToggleTarget(boolVal, animator.GetBool(parameterName)));
                                break;
                            case AnimatorControllerParameterType.Float:
                                animator.SetFloat(parameterName, floatVal);
                                break;
                            case AnimatorControllerParameterType.Int:
                                animator.SetInteger(parameterName, intVal);
                                break;
                            case AnimatorControllerParameterType.Trigger:
                                animator.SetTrigger(parameterName);
                                break;
                            default:
                                // A parameter type outside the four handled here throws, instead
                                // of logging as the outer default does.
                                throw new Exception("Unknown " + typeof(AnimatorControllerParameterType).Name);
                        }
                        break;

                    case ActionType.SetLayerWeights:
                        // Example: with three layers and targetLayer 1, the weights become 0, 1
                        // and 0.
                        for (int i = 0; i < animator.layerCount; i++)
                        {
                            animator.SetLayerWeight(i, (i == targetLayer ? 1 : 0));
                        }
                        break;

                    case ActionType.PlayAnimationClip:
                        if (crossFadeToNewAnimation)
                        {
                            animator.CrossFade(animationStateName, crossFadeTime);
                        }
                        else
                        {
                            animator.Play(animationStateName);
                        }
                        break;

                    default:
                        JalvirelDebug.LogError("Unrecognized animation action type - can't perform action.");
                        break;
                }
            }
        }

        /// <summary>
        /// Performing this kind invokes a serialized UnityEvent whose listeners come from the
        /// inspector or from AddPersistentListener.
        /// </summary>
        [Serializable]
        public class CallMethod : JalvirelBaseActionType
        {
            [SerializeField]
            public ActionEvent m_OnAction = new ActionEvent();

            public override void PerformAction()
            {
                // UnityEvent.Invoke runs the persistent and runtime listeners synchronously, in
                // registration order, before returning.
                m_OnAction.Invoke();
            }

            /// <summary>
            /// A concrete, non-generic UnityEvent subclass marked Serializable is the form Unity
            /// serializes as a field and shows in the inspector.
            /// </summary>
            [Serializable]
            public class ActionEvent : UnityEvent { }

            //This needs to be a method for the inspector to find it
            public void AddPersistentListener(UnityEngine.Events.UnityAction call, UnityEngine.Events.UnityEventCallState callState = UnityEngine.Events.UnityEventCallState.RuntimeOnly)
            {
                // The AddPersistentListener overload taking a UnityAction and a
                // UnityEventCallState is looked up with NonPublic binding, so it is reached by
                // reflection rather than through the public UnityEvent API. The parameter type
                // array selects that overload.
                var method = typeof(ActionEvent).GetMethod("AddPersistentListener", BindingFlags.InvokeMethod | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(UnityEngine.Events.UnityAction), typeof(UnityEngine.Events.UnityEventCallState) }, null);
                method.Invoke(m_OnAction, new object[] { call, callState });
                JalvirelDebug.LogVerbose("There are now " + m_OnAction.GetPersistentEventCount() + " persistent listeners");
            }
        }

        /// <summary>
        /// Instantiates a prefab or list of prefabs and can optionally temporarily move the instantiated object to another transform (like someone's hand) or give the instantiated object a specific group (to later destroy it).  Can also destroy an object on a delay.
        /// </summary>
        [ActionDisplayName("Create or Destroy", priority:-1)]
        [Serializable]
        public class CreateOrDestroy : JalvirelBaseActionType
        {
            /// <summary>
            /// PerformAction runs Create for Create, and DestroyWithDelay for any other value.
            /// </summary>
            public enum CreateOrDestroyType { Create, Destroy }

            [FormerlySerializedAs("createOrDestroyType")]
            public CreateOrDestroyType Type;

            /// <summary>
            /// The prefabs to instantiate, in order. Create copies the collection into a list
            /// before iterating.
            /// </summary>
            public GameObjectCollection PrefabCollection = new GameObjectCollection();

            public GameObjectCollection ToDestroyCollection = new GameObjectCollection();

            /// <summary>
            /// The group name given to every created object. When it is null, the group step is
            /// skipped.
            /// </summary>
            [SerializeField]
            private string _group;

            public string group
            {
                get
                {
                    return _group;
                }
                set
                {
                    _group = value;
                }
            }

            /// <summary>
            /// Spawn pose used only when neither targetTransform nor parentTransform is set.
            /// </summary>
            [SerializeField]
            [FormerlySerializedAs("_goTransform")]
            private Transform _instantiatorTransform;

            public Transform InstantiatorTransform
            {
                get
                {
                    return _instantiatorTransform;
                }
                set
                {
                    _instantiatorTransform = value;
                }
            }

            /// <summary>
            /// First choice for the spawn position. It is paired with the prefab's own
            /// localRotation, not the target's rotation.
            /// </summary>
            public Transform targetTransform;
            /// <summary>
            /// Second choice for the spawn pose. Whenever it is set, it also becomes the parent of
            /// every created object, even when targetTransform chose the position.
            /// </summary>
            public Transform parentTransform;
            /// <summary>
            /// Copied onto a CreationPriority component when the created object has one, and passed
            /// to RecordCreateChange.
            /// </summary>
            public int priority = 100;

            /// <summary>
            /// Set to the owning action's GUID by the JalvirelAction(CreateOrDestroy) constructor.
            /// </summary>
            public string actionId;

            /// <summary>
            /// The delay handed both to RecordDestroyChange and to JalvirelGameObject.Destroy for
            /// each object.
            /// </summary>
            public float delayToDestroy;

            /// <summary>
            /// Private and not marked SerializeField, so Unity does not save it. Each instance
            /// starts with recording on, and only code can turn it off through IsSerialized.
            /// </summary>
            private bool _isSerialized = true;

            public bool IsSerialized
            {
                get
                {
                    return _isSerialized;
                }
                set
                {
                    _isSerialized = value;
                }
            }

            public override void PerformAction()
            {
                if (Type == CreateOrDestroyType.Create)
                {
                    Create();
                }
                else
                {
                    DestroyWithDelay();
                }
            }

            /// <summary>
            /// A public entry for callers that need the created instances, which PerformAction
            /// discards.
            /// </summary>
            public List<GameObject> PerformCreateAction()
            {
                return Create();
            }

            /// <summary>
            /// Instantiates each prefab and chooses its pose in this priority order:
            /// targetTransform, then parentTransform, then InstantiatorTransform, then the world
            /// origin with identity rotation. It parents the object under parentTransform, restores
            /// the prefab's local scale, and gives the object and its direct children UniqueId
            /// components. It then applies priority and group, records the creation when enabled,
            /// and returns the instances in prefab order.
            /// </summary>
            private List<GameObject> Create()
            {
                // Iterates a list copy of the collection, which gives the loop a fixed count and
                // index access.
                List<GameObject> prefabCopies = new List<GameObject>(PrefabCollection);
                List<GameObject> instantiatedPrefabs = new List<GameObject>(prefabCopies.Count);
                for (int i = 0; i < prefabCopies.Count; i++)
                {
                    var prefab = prefabCopies[i];

                    GameObject instantiated;
                    if (targetTransform != null)
                    {
                        // Example: a target at (1, 0, 2) and a prefab whose local rotation is 90
                        // degrees about Y spawns at (1, 0, 2) turned 90 degrees, whatever the
                        // target's own rotation is.
                        instantiated = UnityEngine.Object.Instantiate(prefab, targetTransform.position, prefab.transform.localRotation);
                    }
                    else if (parentTransform != null)
                    {
                        instantiated = UnityEngine.Object.Instantiate(prefab, parentTransform.position, parentTransform.rotation);
                    }
                    else if (InstantiatorTransform != null)
                    {
                        instantiated = UnityEngine.Object.Instantiate(prefab, InstantiatorTransform.position, InstantiatorTransform.rotation);
                    }
                    else
                    {
                        instantiated = UnityEngine.Object.Instantiate(prefab, Vector3.zero, Quaternion.identity);
                    }

                    instantiatedPrefabs.Add(instantiated);

                    // SetParent keeps the world pose by default, so the object stays where it was
                    // spawned while becoming a child.
                    if (parentTransform != null)
                    {
                        instantiated.transform.SetParent(parentTransform);
                    }

                    // Because SetParent keeps the world pose, Unity may adjust the local scale to
                    // offset the parent's scale. Writing the prefab's localScale afterwards makes
                    // the scale relative to the new parent instead.
                    instantiated.transform.localScale = prefab.transform.localScale;

                    //Apply unique identifiers to the object and its children so they can be easily identified when serialized
                    var uniqueIdComponent = instantiated.GetComponent<Serialization.UniqueId>();
                    if (uniqueIdComponent == null)
                    {
                        uniqueIdComponent = instantiated.AddComponent<Serialization.UniqueId>();
                    }
                    // Setup is called whether the component came with the prefab or was just
                    // added.
                    uniqueIdComponent.Setup();
                    // Enumerating a Transform visits only its direct children, so grandchildren do
                    // not get a UniqueId at this step.
                    foreach (Transform childTf in instantiated.transform)
                    {
                        var childUniqueIdComponent = childTf.GetComponent<Serialization.UniqueId>();
                        if (childUniqueIdComponent == null)
                        {
                            childUniqueIdComponent = childTf.gameObject.AddComponent<Serialization.UniqueId>();
                        }
                        childUniqueIdComponent.Setup();
                    }

                    var priorityComponent = instantiated.GetComponent<CreationPriority>();
                    if (priorityComponent != null)
                        priorityComponent.priority = priority;

                    //This is a bit of a hack to make sure that JalvirelGroup setup is called before start
                    //(just in case a different object has a start method that checks if it is in the group)
                    //Note that the group doesn't actually get added to the database until JalvirelGroup setup/start
                    if (group != null)
                    {
                        Jalvirel.Assets.GroupsDatabase.groupDatabaseInstance.GetOrAddGroupByName(group);
                        var immGroupComponent = instantiated.AddComponent<Jalvirel.Assets.JalvirelGroup>();
                        immGroupComponent.AddGroupName(group);
                    }

                    if (_isSerialized)
                    {
                        // The parent's unique id is looked up only when a parent exists, and null
                        // is passed otherwise. Every call also receives the original prefab, the
                        // target, the new instance, the group and the priority.
                        Serialization.SerializationUtils.RecordCreateChange(prefab, targetTransform, instantiated, group, parentTransform != null ? Serialization.SerializationUtils.GetUniqueId(parentTransform.gameObject) : null, priority);
                    }
                }
                return instantiatedPrefabs;
            }

            private void DestroyWithDelay()
            {
                // With an empty collection nothing is recorded or destroyed. Otherwise the
                // destruction is recorded first, with the same delay, and then each object is
                // handed to JalvirelGameObject.Destroy.
                if (ToDestroyCollection.Count() > 0)
                {
                    Serialization.SerializationUtils.RecordDestroyChange(ToDestroyCollection, delayToDestroy);
                    ToDestroyCollection.ForEach(go => JalvirelGameObject.Destroy(go, delayToDestroy));
                }
            }
        }

        /// <summary>
        /// Shown under the display name "None". Performing it has no effect.
        /// </summary>
        [ActionDisplayName("None", priority:0)]
        [Serializable]
        public class Empty : JalvirelBaseActionType
        {
            public override void PerformAction()
            {

            }
        }

        /// <summary>
        /// This class is used to move the user between different locations, via a fade to black if needed.
        /// </summary>
        [Serializable]
        public class JumpToTarget : JalvirelBaseActionType
        {
            /// <summary>
            /// MoveCurrentPlayer only moves. MoveAndRotateCurrentPlayer and ActivateDifferentPlayer
            /// also rotate. LoadScene loads sceneNameTarget instead of moving anyone.
            /// ActivateDifferentPlayer with no playerToActivate moves and rotates the current
            /// player.
            /// </summary>
            public enum JumpType { MoveCurrentPlayer, MoveAndRotateCurrentPlayer, ActivateDifferentPlayer, LoadScene }
            /// <summary>
            /// The way this class can move the user to the appropriate destination.
            /// </summary>
            public JumpType jumpType;

            /// <summary>
            /// The transform to move the player to.
            /// </summary>
            public Transform jumpTarget;

            /// <summary>
            /// Used only when jumpTarget is null. Unity does not serialize Nullable fields, so this
            /// and jumpTargetRotation can only be set from code.
            /// </summary>
            public Vector3? jumpTargetPosition;
            /// <summary>
            /// Used only when jumpTarget is null. If this is also null, the player's current
            /// rotation is the base for the tracking-space adjustment.
            /// </summary>
            public Quaternion? jumpTargetRotation;

            /// <summary>
            /// Whether or not the user needs to confirm starting the jump again after the fade.
            /// </summary>
            public bool askBeforeJump;

            /// <summary>
            /// Whether or not to fade.
            /// </summary>
            public bool fadeBeforeJump = true;

            /// <summary>
            /// The time to use for the fade to black and back again.
            /// </summary>
            public float fadeTimeBeforeJump = 0.5f;

            /// <summary>
            /// The player (with possibly a different configuration) to become active.  This player will then be put at the target position and rotation.
            /// </summary>
            public GameObject playerToActivate;

            /// <summary>
            /// The name of a scene to load as the jump target.
            /// </summary>
            public string sceneNameTarget;

            /// <summary>
            /// This kind reports completion itself, by invoking OnActionFinishedCallback at the end
            /// of PerformJump.
            /// </summary>
            public override bool isInstantaneous
            {
                get
                {
                    return false;
                }
            }

            /// <summary>
            /// Performs the current task on the action data, executing the functionality attached to it.
            /// </summary>
            public override void PerformAction()
            {
                PerformAction((GenericCallbackHolder)null);
            }

            public override void PerformAction(GenericDelegate OnActionFinishedCallback)
            {
                var holder = new GenericCallbackHolder(OnActionFinishedCallback);
                PerformAction(holder);
            }

            /// <summary>
            /// Stores the callback, then builds the final step: either a fade that is handed
            /// PerformJump, or PerformJump directly. That step runs at once, or is passed to an
            /// OK/Cancel dialog when askBeforeJump is set.
            /// </summary>
            public override void PerformAction(GenericCallbackHolder OnActionFinishedCallback)
            {
                this.OnActionFinishedCallback = OnActionFinishedCallback;

                GenericCallbackHolder finalCallback = null;
                // A fade is used only when it is enabled and its time is positive. A
                // fadeTimeBeforeJump of 0 jumps without fading even if fadeBeforeJump is set.
                if (fadeBeforeJump && fadeTimeBeforeJump > 0)
                {
                    // The holder pairs FadeToCallback with PerformJump and the fade time as its
                    // arguments, so running it calls FadeToCallback with both.
                    finalCallback = new GenericCallbackHolder<GenericDelegate, float>(JalvirelScreenFadeManager.FadeToCallback, PerformJump, fadeTimeBeforeJump);
                }
                else
                {
                    finalCallback = new GenericCallbackHolder(PerformJump);
                }

                if (askBeforeJump)
                {
                    // The dialog receives the holder and decides when to run it. Within this
                    // class, OnActionFinishedCallback is invoked only from PerformJump.
                    JalvirelDialogBox.ShowOkCancelDialog("Jump to this location?", finalCallback);
                }
                else
                {
                    finalCallback.DoCallback();
                }
            }

            /// <summary>
            /// For LoadScene, the method returns straight after requesting the scene and does not
            /// reach the completion callback at the end. Every other type ends by invoking the
            /// callback, even when the jump threw, because the exception is caught and logged.
            /// </summary>
            private void PerformJump()
            {
                if (jumpType == JumpType.LoadScene)
                {
                    UnityEngine.SceneManagement.SceneManager.LoadScene(sceneNameTarget);
                    return;
                }
                else
                {
                    try
                    {
                        // The player is looked up when the jump happens, not when PerformAction
                        // was called, so a fade or dialog in between can change which object is
                        // found.
                        GameObject player = JalvirelPlayerManager.Player;

                        if (player == null)
                        {
                            throw new Exception("Couldn't find the player to jump to the target!");
                        }

                        // Deactivates the current player before activating the new one, then
                        // treats the new one as the object to move. Without playerToActivate, the
                        // current player is moved instead.
                        if ((jumpType == JumpType.ActivateDifferentPlayer) && (playerToActivate != null))
                        {
                            JalvirelDebug.LogVerbose("Jumping between players; from '" + player.name + "' to '" + playerToActivate.name + "'");

                            player.SetActive(false);
                            playerToActivate.SetActive(true);
                            player = playerToActivate;
                        }
                        // The player, or the one just activated, is put at the target.
                        {
                            JalvirelDebug.LogVerbose("Jumping '" + player.name + "' to target '" + (jumpTarget != null ? jumpTarget.name : string.Empty) + "'");

                            // A target transform takes precedence over jumpTargetPosition. With
                            // neither set, the throw is caught below and nothing is moved.
                            if ((jumpTarget == null) && (jumpTargetPosition == null))
                            {
                                throw new Exception("No jump target is defined.");
                            }

                            Vector3 targetPosition = jumpTarget != null ? jumpTarget.position : this.jumpTargetPosition.Value;
    						
                            // The target height is raised so the controller capsule's bottom lands
                            // on the target point, not its pivot. Example: height 2 with center.y
                            // 0 adds 1, while height 2 with center.y 1 adds 0, because that
                            // capsule's bottom already sits at the pivot.
                            CharacterController playerCharacterController = player.GetComponentInChildren<CharacterController>();
                            if (playerCharacterController != null)
                            {
                                //Note that it may actually be more accurate to use some characteristics from the capsule object's collider
                                //instead of what we do here, but I think it would involve hardcoding a specific layer
                                targetPosition.y += (playerCharacterController.height / 2f) - playerCharacterController.center.y;
                            }

                            player.transform.position = targetPosition;
                            if (jumpType != JumpType.MoveCurrentPlayer)
                            {
                                // The tracking space's rotation is read before the player is
                                // rotated, and its inverse is multiplied into the chosen rotation.
                                // This takes that rotation back out of the value applied to the
                                // player.
                                var preservedTrackingSpaceRotation = Jalvirel.VR.Bridge.GetTrackingSpaceRotation(player);

                                // Rotation priority is jumpTarget's rotation, then
                                // jumpTargetRotation, then the player's current rotation.
                                Quaternion rotationToUse = jumpTarget != null ? jumpTarget.rotation : (jumpTargetRotation ?? player.transform.rotation);

                                rotationToUse *= Quaternion.Inverse(preservedTrackingSpaceRotation);

                                Type fpcType = JalvirelCompilerUtils.JalvirelSimpleFPCType;
                                // Without the first-person controller type, the transform is rotated directly.
                                var simpleFpc = fpcType != null ? player.GetComponent(fpcType) : null;
                                if (simpleFpc != null)
                                {
                                    // The controller type is only known at run time through
                                    // JalvirelCompilerUtils, so SetCharacterRotation is found and
                                    // called by reflection, passing the rotation and true.
                                    simpleFpc.GetType().GetMethod("SetCharacterRotation", BindingFlags.Public | BindingFlags.Instance).Invoke(simpleFpc, new object[] { rotationToUse, true });
                                }
                                else
                                {
                                    player.transform.rotation = rotationToUse;
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        JalvirelDebug.LogException(e, "Can't perform jump action");
                    }
                }

                if (OnActionFinishedCallback != null)
                {
                    OnActionFinishedCallback.DoCallback();
                }
            }
        }

        /// <summary>
        /// Turns a set of JalvirelCanvas targets on or off, or toggles them, passing one listener
        /// delegate to each canvas's Toggle.
        /// </summary>
        [Serializable]
        public class ManageCanvas : JalvirelBaseActionType
        {
            /// <summary>
            /// canvas, ManageCanvasTag and ManageCanvasLayer are the inputs Upgrade uses to fill
            /// ManageCanvasTargets whenever canvasTargetType is not None.
            /// </summary>
            public JalvirelCanvas canvas;

            public int ManageCanvasLayer;
            public string ManageCanvasTag = "Untagged";

            public CanvasCollection ManageCanvasTargets = new CanvasCollection();

            public ToggleType canvasToggleType = ToggleType.SetOn;

            /// <summary>
            /// With None, ManageCanvasTargets is used exactly as stored.
            /// </summary>
            public TargetType canvasTargetType;

            /// <summary>
            /// Private and not serialized. It is passed to every canvas's Toggle and cleared by
            /// Destroy.
            /// </summary>
            private GenericDelegate<bool> OnCanvasToggle;

            public override void PerformAction()
            {
                // The collection is refreshed from the single canvas, tag and layer on every
                // perform, before the copy below is taken.
                if (canvasTargetType != TargetType.None)
                {
                    ManageCanvasTargets.Upgrade(canvasTargetType, canvas, ManageCanvasTag, ManageCanvasLayer);
                }

                //Making a copy since a canvas can possibly remove itself from the collection as part of its Awake method
                //(so foreach over ManageCanvasTargets could throw an exception if the collection is modified while being
                //iterated over)
                var canvasesCopy = new List<JalvirelCanvas>(ManageCanvasTargets);
                foreach (JalvirelCanvas canvasTask in canvasesCopy)
                {
                    // A null entry logs an error and ends the loop, so canvases after it in the
                    // copy are not toggled.
                    if (canvasTask == null)
                    {
                        JalvirelDebug.LogError("Attempting to perform " + typeof(ManageCanvas).Name + " action, but no target is defined.");
                        break;
                    }
                    else
                    {
                        // SetOn and SetOff become a forced true or false. Toggle leaves the
                        // override null for the canvas's Toggle.
                        bool? isOnOverride = null;
                        if (canvasToggleType == ToggleType.SetOn)
                        {
                            isOnOverride = true;
                        }
                        else if (canvasToggleType == ToggleType.SetOff)
                        {
                            isOnOverride = false;
                        }
                        canvasTask.Toggle(OnCanvasToggle, isOnOverride);
                        // In Single mode only the first canvas in the copy is processed.
                        if (ManageCanvasTargets.targetType == ObjectCollection.TargetType.Single)
                        {
                            break;
                        }
                    }
                }
            }

            /// <summary>
            /// Drops every listener registered through RegisterForCanvasToggleEvent.
            /// </summary>
            public override void Destroy()
            {
                OnCanvasToggle = null;
            }

            public void RegisterForCanvasToggleEvent(GenericDelegate<bool> listener)
            {
                //It's necessary to remove the listener first in case it is already registered
                OnCanvasToggle -= listener;

                // Removing a delegate that is not subscribed has no effect, so registering the
                // same listener twice still leaves exactly one subscription.
                OnCanvasToggle += listener;
            }
        }

        /// <summary>
        /// Moves, rotates and/or scales target transforms by matching another transform, setting
        /// values directly or adding offsets. When recording is on, it then records the resulting
        /// transform state.
        /// </summary>
        [Serializable]
        public class MoveRotateScale : JalvirelBaseActionType, ISerializableAction
        {
            /// <summary>
            /// Bit flags: Position is 1, Rotation is 2 and Scale is 4, so the default of all three
            /// is 7.
            /// </summary>
            public enum ChangeParameter { Position = 1 << 0, Rotation = 1 << 1, Scale = 1 << 2 }

            public enum ChangeType { MatchATarget, SetDirectly, AddAnOffset }

            /// <summary>
            /// Whether or not the transform will be moved, spun, and/or scaled
            /// </summary>
            public ChangeParameter parametersToChange = ChangeParameter.Position | ChangeParameter.Rotation | ChangeParameter.Scale;

            /// <summary>
            /// Change the transform directly (to a new local position, for example), match another transform's game state (match another transform's position, for example), or add an offset to it
            /// </summary>
            public ChangeType changeType = ChangeType.SetDirectly;

            public TransformCollection MoveRotateScaleTargets = new TransformCollection();

            /// <summary>
            /// The transform to move, spin, and/or scale
            /// </summary>
            public Transform transformToChange;

            /// <summary>
            /// Can target a single object or multiple objects by tag or layer. This is the same as how the Toggle Visibility Action does it
            /// </summary>
            public TargetType targetType;

            /// <summary>
            /// If "match" is chosen, this transform will be matched to it
            /// </summary>
            public Transform transformToMatch;

            /// <summary>
            /// Read only by SetDirectly and AddAnOffset for position and rotation. Scale is applied
            /// to localScale in every change type.
            /// </summary>
            [SerializeField]
            private Space _space;
            /// <summary>
            /// Whether to use local position or not if .Set Directly or .Add an Offset.  Ignored when .Match another target
            /// </summary>

            public Space Space
            {
                get { return _space; }
                set { _space = value; }
            }

            public Vector3 positionParameter = Vector3.zero;
            public Quaternion rotationParameter = Quaternion.identity;
            public Vector3 scaleParameter = Vector3.one;

            /// <summary>
            /// Marked SerializeField, so unlike CreateOrDestroy's flag this setting is saved with
            /// the action.
            /// </summary>
            [SerializeField]
            private bool _isSerialized = true;

            /// <summary>
            /// Clearing is done by masking with the other two flags. Example: 7 with changePosition
            /// set to false becomes 7 &amp; 6, which is 6.
            /// </summary>
            public bool changePosition
            {
                get
                {
                    return Utils.ContainsValue(parametersToChange, ChangeParameter.Position);
                }
                set
                {
                    if (value)
                        parametersToChange |= ChangeParameter.Position;
                    else
                        parametersToChange &= ChangeParameter.Rotation | ChangeParameter.Scale;
                }
            }

            /// <summary>
            /// Example: Position plus Rotation (3) with changeRotation set to false becomes 3 &amp;
            /// 5, which is 1.
            /// </summary>
            public bool changeRotation
            {
                get
                {
                    return Utils.ContainsValue(parametersToChange, ChangeParameter.Rotation);
                }
                set
                {
                    if (value)
                        parametersToChange |= ChangeParameter.Rotation;
                    else
                        parametersToChange &= ChangeParameter.Position | ChangeParameter.Scale;
                }
            }

            /// <summary>
            /// Example: 7 with changeScale set to false becomes 7 &amp; 3, which is 3.
            /// </summary>
            public bool changeScale
            {
                get
                {
                    return Utils.ContainsValue(parametersToChange, ChangeParameter.Scale);
                }
                set
                {
                    if (value)
                        parametersToChange |= ChangeParameter.Scale;
                    else
                        parametersToChange &= ChangeParameter.Position | ChangeParameter.Rotation;
                }
            }

            /// <summary>
            /// This kind reports completion itself at the end of PerformChange.
            /// </summary>
            public override bool isInstantaneous
            {
                get
                {
                    return false;
                }
            }

            public override void PerformAction()
            {
                PerformAction((GenericCallbackHolder)null);
            }

            public override void PerformAction(GenericDelegate OnActionFinishedCallback)
            {
                var holder = new GenericCallbackHolder(OnActionFinishedCallback);
                PerformAction(holder);
            }

            /// <summary>
            /// The change is synchronous, so the stored callback is invoked before this method
            /// returns. The exception is when PerformChange returns early on an error, in which
            /// case it is not invoked.
            /// </summary>
            public override void PerformAction(GenericCallbackHolder OnActionFinishedCallback)
            {
                this.OnActionFinishedCallback = OnActionFinishedCallback;
                PerformChange();
            }

            /// <summary>
            /// Based on the current change type and change parameters, this moves, rotates and/or scales the target transforms.
            /// </summary>
            private void PerformChange()
            {
                // The transformToChange field is the single-object input to Upgrade, and the tag
                // and layer are fixed values.
                if (targetType != TargetType.None)
                {
                    //Note that using the default tag "Untagged" here is a bit hacky since really the
                    //layer is what we are concerned with, but since we can only match a layer OR a tag due
                    //to how TransformCollection works this is currently the best we can do
                    MoveRotateScaleTargets.Upgrade(targetType, transformToChange, "Untagged", 0);
                }

                // The loop variable hides the transformToChange field, so inside the loop that
                // name means the current collection entry.
                foreach (Transform transformToChange in MoveRotateScaleTargets)
                {
                    // A null entry logs and returns. That skips the remaining targets, the
                    // recording pass and the completion callback.
                    if (transformToChange == null)
                    {
                        JalvirelDebug.LogError("MoveRotateScale action doesn't have a target to move, rotate, or scale.");
                        return;
                    }

                    // Matching copies world position and rotation but localScale, because
                    // Transform has no settable world scale.
                    if (changeType == ChangeType.MatchATarget)
                    {
                        if (transformToMatch == null)
                        {
                            JalvirelDebug.LogError("MoveRotateScale can't match the target transform because no target is defined.");
                            return;
                        }

                        if (Utils.ContainsValue(parametersToChange, ChangeParameter.Position))
                        {
                            transformToChange.position = transformToMatch.position;
                        }
                        if (Utils.ContainsValue(parametersToChange, ChangeParameter.Rotation))
                        {
                            transformToChange.rotation = transformToMatch.rotation;
                        }
                        if (Utils.ContainsValue(parametersToChange, ChangeParameter.Scale))
                        {
                            transformToChange.localScale = transformToMatch.localScale;
                        }
                    }
                    else if (changeType == ChangeType.SetDirectly)
                    {
                        // Example: a positionParameter of (0, 1, 0) puts the object one unit above
                        // its parent's origin with Space.Self, and at world (0, 1, 0) with
                        // Space.World.
                        if (Utils.ContainsValue(parametersToChange, ChangeParameter.Position))
                        {
                            if (Space == Space.Self)
                            {
                                transformToChange.localPosition = positionParameter;
                            }
                            else
                            {
                                transformToChange.position = positionParameter;
                            }
                        }
                        if (Utils.ContainsValue(parametersToChange, ChangeParameter.Rotation))
                        {
                            if (Space == Space.Self)
                            {
                                transformToChange.localRotation = rotationParameter;
                            }
                            else
                            {
                                transformToChange.rotation = rotationParameter;
                            }
                        }
                        if (Utils.ContainsValue(parametersToChange, ChangeParameter.Scale))
                        {
                            transformToChange.localScale = scaleParameter;
                        }
                    }
                    else if (changeType == ChangeType.AddAnOffset)
                    {
                        if (Utils.ContainsValue(parametersToChange, ChangeParameter.Position))
                        {
                            if (Space == Space.Self)
                            {
                                transformToChange.localPosition += positionParameter;
                            }
                            else
                            {
                                transformToChange.position += positionParameter;
                            }
                        }
                        if (Utils.ContainsValue(parametersToChange, ChangeParameter.Rotation))
                        {
                            if (Space == Space.Self)
                            {
                                // The offset is multiplied on the right of the current rotation,
                                // so it turns the object about its own axes. With Space.Self it is
                                // applied to localRotation, and otherwise to rotation.
                                transformToChange.localRotation *= rotationParameter;
                            }
                            else
                            {
                                transformToChange.rotation *= rotationParameter;
                            }
                        }
                        if (Utils.ContainsValue(parametersToChange, ChangeParameter.Scale))
                        {
                            // Scale offsets add component by component. Example: a localScale of
                            // (1, 1, 1) plus a scaleParameter of (1, 1, 1) gives (2, 2, 2).
                            transformToChange.localScale += scaleParameter;
                        }
                    }

                    // In Single mode only the first entry is changed.
                    if (this.MoveRotateScaleTargets.targetType == ObjectCollection.TargetType.Single)
                    {
                        break;
                    }
                }

                // This second pass runs after all changes. It records each entry in the collection
                // that ShouldBeSerialized accepts, and only while recording is enabled.
                foreach (Transform transformToChange in MoveRotateScaleTargets)
                {
                    if (SerializationUtils.ShouldBeSerialized(transformToChange))
                    {
                        if (_isSerialized)
                        {
                            Serialization.SerializationUtils.RecordTransformState(transformToChange);
                        }
                    }
                }

                if (OnActionFinishedCallback != null)
                {
                    OnActionFinishedCallback.DoCallback();
                }
            }

            public bool IsSerialized
            {
                get
                {
                    return _isSerialized;
                }
                set
                {
                    _isSerialized = value;
                }
            }

            /// <summary>
            /// The states are yielded lazily, so each TransformState is built as the caller
            /// enumerates and reflects the transform at that moment. Entries that
            /// ShouldBeSerialized rejects are skipped.
            /// </summary>
            public IEnumerable<ItemState> GetCurrentStateOfAllTargets()
            {
                foreach (Transform target in MoveRotateScaleTargets)
                {
                    if (SerializationUtils.ShouldBeSerialized(target))
                    {
                        yield return new TransformState(target);
                    }
                }
            }
        }

        /// <summary>
        /// Plays, stops, pauses or toggles one clip through JalvirelAudioManager. It completes when
        /// playback finishes, or at once when nothing is started.
        /// </summary>
        [Serializable]
        public class PlayAudio : JalvirelBaseActionType
        {
            public AudioClip audioClip;

            public enum AudioMode { PlayOnceOnly, PlayEveryTime, PlayIfNotAlreadyPlaying, PlayOrStopToggle, PauseIfPlaying, PlayOrPauseToggle, StopIfPlaying, StopAllAudio }
            public AudioMode audioMode = AudioMode.PlayOrStopToggle;

            public float audioClipVolume = 1f;
            public bool fadeAudioInOut = false;
            /// <summary>
            /// Passed to the audio manager only when fadeAudioInOut is set; otherwise 0 is passed.
            /// </summary>
            public float fadeAudioTime = 0.50f;

            public bool loop;

            /// <summary>
            /// Private and not serialized, so PlayOnceOnly counts per instance. It is set once this
            /// data has started playback.
            /// </summary>
            private bool hasPlayedAudio;

            public override bool isInstantaneous
            {
                get
                {
                    return false;
                }
            }

            /// <summary>
            /// Performs the current task on the action data, executing the functionality attached to it.
            /// </summary>
            public override void PerformAction()
            {
                PerformAction((GenericCallbackHolder)null);
            }

            public override void PerformAction(GenericDelegate OnActionFinishedCallback)
            {
                var holder = new GenericCallbackHolder(OnActionFinishedCallback);
                PerformAction(holder);
            }

            public override void PerformAction(GenericCallbackHolder OnActionFinishedCallback)
            {
                // PlayOnceOnly plays nothing on later calls, so it finishes at once.
                if (audioMode == AudioMode.PlayOnceOnly && hasPlayedAudio)
                {
                    GenericCallbackHolder.DoCallback(OnActionFinishedCallback);
                    return;
                }

                // Sampled before any stop, so the toggle and conditional modes decide on the state
                // as it was when the action began.
                bool audioIsPlaying = JalvirelAudioManager.IsPlaying(audioClip);

                if (audioMode == AudioMode.StopAllAudio)
                {
                    // Stops every clip the manager is playing, not just audioClip, and then
                    // completes at once through the else branch below.
                    JalvirelAudioManager.StopAll(fadeAudioInOut ? fadeAudioTime : 0);
                }
                else if (audioMode != AudioMode.PauseIfPlaying 
                    && audioMode != AudioMode.PlayOrPauseToggle 
                    && audioMode != AudioMode.PlayIfNotAlreadyPlaying 
                    && audioMode != AudioMode.PlayOnceOnly)
                {
                    // PlayEveryTime, PlayOrStopToggle and StopIfPlaying stop this clip first. The
                    // pause, pause-toggle, play-if-not-playing and play-once modes leave it as it
                    // is.
                    JalvirelAudioManager.StopAll(audioClip, fadeAudioInOut ? fadeAudioTime : 0);
                }
                
                //While we don't currently support simulataneous audio playing, it is possible to do this now (there's no blocking logic)
                if ((audioMode == AudioMode.PlayEveryTime) 
                    || (audioMode == AudioMode.PlayOnceOnly) 
                    || ((audioMode == AudioMode.PlayOrStopToggle) && !audioIsPlaying) 
                    || ((audioMode == AudioMode.PlayIfNotAlreadyPlaying) && !audioIsPlaying)
                    || ((audioMode == AudioMode.PlayOrPauseToggle) && !audioIsPlaying))
                {
                    // Example: with PlayOrStopToggle and the clip playing, the clip was stopped
                    // above and, since audioIsPlaying was true, this branch is skipped and the
                    // action completes at once. With the clip silent, playback starts here. The
                    // caller's callback is stored only when playback starts.
                    this.OnActionFinishedCallback = OnActionFinishedCallback;
                    // The manager is given OnPlayAudioFinished rather than the caller's holder, so
                    // completion goes through the stored OnActionFinishedCallback.
                    JalvirelAudioManager.PlayAudio2D(audioClip, audioClipVolume, fadeAudioInOut ? fadeAudioTime : 0, loop, new GenericCallbackHolder(OnPlayAudioFinished));
                    hasPlayedAudio = true;
                }                
                else
                {
                    // Modes that only stop or pause finish at once.
                    GenericCallbackHolder.DoCallback(OnActionFinishedCallback);
                }

                // For these modes, the completion callback has already been invoked in the else
                // branch before the pause or toggle is applied.
                if ((audioMode == AudioMode.PauseIfPlaying && audioIsPlaying))
                {
                    JalvirelAudioManager.TogglePlayPause(audioClip, ToggleType.SetOff);
                }
                else if ((audioMode == AudioMode.PlayOrPauseToggle && audioIsPlaying))
                {
                    JalvirelAudioManager.TogglePlayPause(audioClip, ToggleType.Toggle);
                }
            }

            /// <summary>
            /// Invoked by the audio manager when playback ends, and forwards to the callback stored
            /// when that playback started.
            /// </summary>
            private void OnPlayAudioFinished()
            {
                if (OnActionFinishedCallback != null)
                {
                    OnActionFinishedCallback.DoCallback();
                }
            }

            public override void Destroy()
            {
                base.Destroy();
            }

        }

        /// <summary>
        /// Plays a MovieTexture on one or more renderers, with its audio on an AudioSource. Each
        /// renderer gets one playback task, tracked in static dictionaries shared by every
        /// PlayVideo instance.
        /// </summary>
        [Serializable]
        public class PlayVideo : JalvirelBaseActionType
        {
            public VideoCollection VideoTargets = new VideoCollection();

            public Renderer videoTarget;

            public int videoLayerTarget;

            public string videoTagTarget;

            public TargetType videoTargetType;

            public MovieTexture videoClip;

            public float videoAudioClipVolume = 1f;
            /// <summary>
            /// Besides the configured value, this field is overwritten during playback with the
            /// source found for, or created on, the screen being played.
            /// </summary>
            public AudioSource audioSourceToUseForAudioClip;
            public bool createAudioSource = true;

            public enum VideoMode { PlayOnceOnly, PlayEveryTime, PlayIfNotAlreadyPlaying, PlayOrStopToggle, PauseIfPlaying, PlayOrPauseToggle, StopIfPlaying }
            public VideoMode videoMode = VideoMode.PlayOrStopToggle;

            public bool loop;

            /// <summary>
            /// Static and keyed by renderer, so a play started by any instance stops that
            /// renderer's previous task before replacing its entry.
            /// </summary>
            private static Dictionary<Renderer, Task> playVideoTasks = new Dictionary<Renderer, Task>();
            /// <summary>
            /// Remembers the AudioSource created on each screen, so later plays on that screen
            /// reuse it instead of adding another component.
            /// </summary>
            private static Dictionary<Renderer, AudioSource> audioSourcesPerPlayingScreen = new Dictionary<Renderer, AudioSource>();

            /// <summary>
            /// Private and not serialized, so PlayOnceOnly counts per instance.
            /// </summary>
            private bool hasPlayedVideo;

            public override bool isInstantaneous
            {
                get
                {
                    return false;
                }
            }

            /// <summary>
            /// Performs the current task on the action data, executing the functionality attached to it.
            /// </summary>
            public override void PerformAction()
            {
                PerformAction((GenericCallbackHolder)null);
            }

            public override void PerformAction(GenericDelegate OnActionFinishedCallback)
            {
                var holder = new GenericCallbackHolder(OnActionFinishedCallback);
                PerformAction(holder);
            }

            /// <summary>
            /// For each renderer, the decisions are based on whether a movie was playing before
            /// this action. Modes that restart or stop stop the current movie, stop cases blank the
            /// screen, play cases start a new task, and pause cases pause.
            /// </summary>
            public override void PerformAction(GenericCallbackHolder OnActionFinishedCallback)
            {
                if (videoTargetType != TargetType.None)
                {
                    VideoTargets.Upgrade(videoTargetType, videoTarget, videoTagTarget, videoLayerTarget);
                }

                // A list copy fixes the targets for the loop after Upgrade has refreshed the
                // collection.
                var actualTargets = new List<Renderer>(VideoTargets);

                //Note that while we could start two videos at the same time, we are currently storing a dictionary of video targets to tasks - this will cause the first task to be canceled when the second task starts playing on the same plane
                //Using a list instead of a dictionary would allow this, but that might get complicated to manage (especially when stopping or pausing)
                //Alternatively, we could build a dictionary of <Task, Target> and get the video target out of the task.  Not sure if the task can store that info for us?

                if ((videoMode == VideoMode.PlayOnceOnly) && hasPlayedVideo)
                {
                    // A repeated PlayOnceOnly call changes nothing.
                    return;
                }

                for (int i = 0; i < actualTargets.Count; i++)
                {
                    var videoTaskTarget = actualTargets[i];

                    if (videoTaskTarget == null)
                    {
                        JalvirelDebug.LogError("Can't play the video clip: no target has been selected to play the video on.");
                        // A null entry logs and returns, so later targets in the list are not
                        // processed.
                        return;
                    }

                    // Whatever MovieTexture is on the screen's material counts as current,
                    // whichever action put it there.
                    var currentlyPlayingMovie = videoTaskTarget.material.mainTexture as MovieTexture;

                    var movieIsPlaying = (currentlyPlayingMovie != null) && currentlyPlayingMovie.isPlaying;

                    if (currentlyPlayingMovie != null)
                    {
                        // Example: with PlayIfNotAlreadyPlaying and a paused movie on the screen,
                        // the movie is stopped here and started again below. With a movie already
                        // playing, it is left alone.
                        if ((videoMode == VideoMode.PlayEveryTime) || (videoMode == VideoMode.StopIfPlaying) || (videoMode == VideoMode.PlayOrStopToggle) || (!movieIsPlaying && (videoMode == VideoMode.PlayIfNotAlreadyPlaying)))
                        {
                            TaskUtils.StopIfExists(GetPlayVideoTask(videoTaskTarget));

                            currentlyPlayingMovie.Stop();
                            if (audioSourceToUseForAudioClip != null)
                            {
                                audioSourceToUseForAudioClip.Stop();
                            }
                        }
                    }

                    //We need to check too as it's not clear if the first if block below will set the new texture to play after stopping or not (it doesn't appear to)
                    if ((videoMode == VideoMode.StopIfPlaying) || (movieIsPlaying && (videoMode == VideoMode.PlayOrStopToggle)))
                    {
                        // StopIfPlaying, and PlayOrStopToggle on a playing movie, blank the screen
                        // so no stopped frame stays visible.
                        actualTargets[i].material.mainTexture = null;
                    }

                    //Using PlayEveryTime may or may not result in a hanging/frozen frame as internally I believe the MovieTexture implementation switches the video and/or audio objects
                    if ((videoMode == VideoMode.PlayEveryTime) || (videoMode == VideoMode.PlayOnceOnly) || ((videoMode == VideoMode.PlayOrStopToggle) && !movieIsPlaying) || ((videoMode == VideoMode.PlayIfNotAlreadyPlaying) && !movieIsPlaying) || ((videoMode == VideoMode.PlayOrPauseToggle) && !movieIsPlaying))
                    {
                        this.OnActionFinishedCallback = OnActionFinishedCallback;
                        TaskUtils.StopIfExists(GetPlayVideoTask(videoTaskTarget));

                        // Only PlayOrPauseToggle skips the rewind, so it calls Play without
                        // stopping first. All other play modes stop before playing.
                        bool rewindBeforePlaying = !(videoMode == VideoMode.PlayOrPauseToggle);
                        // The lambda captures this iteration's renderer, so each task's finish
                        // handler works on its own screen.
                        var newPlayVideoTask = new Task(playVideo(videoTaskTarget, rewindBeforePlaying), true, (wasCanceled) => OnPlayVideoFinished(videoTaskTarget, wasCanceled));
                        SetPlayVideoTask(videoTaskTarget, newPlayVideoTask);

                        hasPlayedVideo = true;
                    }


                    if (currentlyPlayingMovie != null)
                    {
                        // These modes stop the task without blanking the screen and then pause
                        // both the movie and its audio source.
                        if (((videoMode == VideoMode.PauseIfPlaying) && movieIsPlaying) || ((videoMode == VideoMode.PlayOrPauseToggle) && movieIsPlaying))
                        {
                            TaskUtils.StopIfExists(GetPlayVideoTask(videoTaskTarget));

                            currentlyPlayingMovie.Pause();
                            if (audioSourceToUseForAudioClip != null)
                            {
                                audioSourceToUseForAudioClip.Pause();
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Returns null for a renderer that has no task yet, and that null is what StopIfExists
            /// receives.
            /// </summary>
            private Task GetPlayVideoTask(Renderer videoTaskTarget)
            {
                if (playVideoTasks.ContainsKey(videoTaskTarget))
                {
                    return playVideoTasks[videoTaskTarget];
                }
                else
                {
                    return null;
                }
            }

            private void SetPlayVideoTask(Renderer videoTaskTarget, Task value)
            {
                playVideoTasks[videoTaskTarget] = value;
            }

            /// <summary>
            /// Puts the clip on the screen and rewinds it if asked. It then starts the clip with
            /// the loop setting, routes its audio to an AudioSource, and yields each frame until
            /// the movie stops playing.
            /// </summary>
            private IEnumerator playVideo(Renderer videoTaskTarget, bool rewindBeforePlaying)
            {
                var baseTexture = (Texture)videoClip;
                videoTaskTarget.material.mainTexture = baseTexture;

                var currentlyPlayingMovie = baseTexture as MovieTexture;
                if (rewindBeforePlaying)
                {
                    // MovieTexture.Stop rewinds to the beginning, so stopping before Play restarts
                    // the clip from the start.
                    currentlyPlayingMovie.Stop();
                    if (audioSourceToUseForAudioClip != null)
                    {
                        audioSourceToUseForAudioClip.Stop();
                    }
                }

                currentlyPlayingMovie.loop = loop;
                currentlyPlayingMovie.Play();

                //Also play the audio
                if (currentlyPlayingMovie.audioClip != null)
                {
                    //We could also tie the AudioSource in with the JalvirelSoundEffect class so we can sc adjust sound levels globally if/when needed
                    if (audioSourcesPerPlayingScreen.ContainsKey(videoTaskTarget))
                    {
                        // A source created earlier for this screen takes precedence over the
                        // configured audioSourceToUseForAudioClip.
                        audioSourceToUseForAudioClip = audioSourcesPerPlayingScreen[videoTaskTarget];
                    }

                    // Adds and remembers a source on the screen's GameObject when none is
                    // available and creation is allowed. When creation is not allowed and there is
                    // no source, an error is logged and the video plays without sound.
                    if (createAudioSource && (audioSourceToUseForAudioClip == null))
                    {
                        audioSourceToUseForAudioClip = videoTaskTarget.gameObject.AddComponent<AudioSource>();
                        audioSourcesPerPlayingScreen[videoTaskTarget] = audioSourceToUseForAudioClip;
                    }
                    else if (!createAudioSource && (audioSourceToUseForAudioClip == null))
                    {
                        JalvirelDebug.LogError("No audio source has been defined to play the audio clip for this video.");
                    }

                    if (audioSourceToUseForAudioClip != null)
                    {
                        audioSourceToUseForAudioClip.clip = currentlyPlayingMovie.audioClip;
                        audioSourceToUseForAudioClip.volume = videoAudioClipVolume;
                        JalvirelDebug.LogVerbose("Playing: " + audioSourceToUseForAudioClip.isPlaying);
                        audioSourceToUseForAudioClip.Play();
                    }
                }

                // With loop set, the movie keeps playing, so this loop and its task run until the
                // task is stopped from outside.
                while (currentlyPlayingMovie.isPlaying)
                {
                    yield return null;
                }

                JalvirelDebug.LogVerbose("Got to finish");
            }

            /// <summary>
            /// stoppedManually receives the task's wasCanceled flag. The completion callback runs
            /// in both cases, but only a natural finish rewinds the clip and blanks the screen. A
            /// cancelled task leaves the screen as the step that cancelled it arranged it.
            /// </summary>
            private void OnPlayVideoFinished(Renderer videoTaskTarget, bool stoppedManually)
            {
                if (OnActionFinishedCallback != null)
                {
                    OnActionFinishedCallback.DoCallback();
                }

                //Will force texture to the beginning of the clip and unset it from the surface it is playing on (by returning to the base texture)
                if (!stoppedManually)
                {
                    // Putting the clip back and calling Stop rewinds it before the texture is
                    // cleared.
                    var baseTexture = (Texture)videoClip;
                    videoTaskTarget.material.mainTexture = baseTexture;
                    var currentlyPlayingMovie = baseTexture as MovieTexture;
                    currentlyPlayingMovie.Stop();
                    if (audioSourceToUseForAudioClip != null)
                    {
                        audioSourceToUseForAudioClip.Stop();
                    }

                    //Revert the screen back to black
                    videoTaskTarget.material.mainTexture = null;
                }

                JalvirelDebug.LogVerbose("Movie finished naturally: " + !stoppedManually);
            }

            public override void Destroy()
            {
                base.Destroy();
            }

        }

        /// <summary>
        /// Only LoadScene exists. A null SceneToLoad leaves the current scene in place.
        /// </summary>
        [ActionDisplayName("Scene Management", priority: -1)]
        [Serializable]
        public class SceneManagement : JalvirelBaseActionType
        {
            public enum SceneManagementType { LoadScene }
            public SceneManagementType Type;

            public SceneField SceneToLoad;

            public string actionId;

            public override void PerformAction()
            {
                if (Type == SceneManagementType.LoadScene)
                {
                    LoadScene();
                }
            }

            private void LoadScene()
            {
                if (SceneToLoad != null)
                {
                    // The SceneField is converted to its scene name string and loaded with
                    // SceneManager.LoadScene, which by default replaces the open scenes.
                    UnityEngine.SceneManagement.SceneManager.LoadScene((string)SceneToLoad);
                }
            }
        }


        [Serializable]
        public class SwapAlternates : JalvirelBaseActionType, ISerializableAction
        {
            /// <summary>
            /// Private and not serialized, so cycling starts from index 0 for each new instance.
            /// The GameObject and material branches share it.
            /// </summary>
            private int currentSwapIndex;

            public enum SwapAlternatesMode { Cycle, TurnOnSpecificEntry }

            /// <summary>
            /// A list of objects to alternate between - one active at a time, with all others turned off.
            /// </summary>
            public List<GameObject> alternateObjects = new List<GameObject>();

            /// <summary>
            /// A list of materials to alternate between.
            /// </summary>
            public List<Material> alternateMaterials = new List<Material>();

            /// <summary>
            /// A list of colors to alternate between.
            /// </summary>
            public List<Color> alternateColors = new List<Color>();

            /// <summary>
            /// A list of textures to alternate between.
            /// </summary>
            public List<Texture> alternateTextures = new List<Texture>();

            /// <summary>
            /// Specifies whether to turn on a specific entry, or -1 to cycle
            /// </summary>
            public int alternatesSpecificEntry = -1;

            public enum SwapTarget { GameObject, Material, Texture, Color }

            /// <summary>
            /// Specifies the type of object to target for swapping alternates out
            /// </summary>
            public SwapTarget swapTarget;

            /// <summary>
            /// SwapAlternatesTarget, SwapAlternatesLayer and SwapAlternatesTag are the inputs
            /// Upgrade uses to fill SwapAlternatesTargets when targetType is not None.
            /// </summary>
            public GameObject SwapAlternatesTarget;

            public int SwapAlternatesLayer;
            public string SwapAlternatesTag = "Untagged";

            public TargetType targetType;

            /// <summary>
            /// The objects whose renderers get their materials, colors or textures swapped.
            /// Filled from the target, tag or layer when a target type is set.
            /// </summary>
            public GameObjectCollection SwapAlternatesTargets = new GameObjectCollection();

            /// <summary>
            /// Used if you want to keep certain properties on the material - specify the property name and, if needed, a custom shader keyword.
            /// </summary>
            public List<MaterialChannel> channelsToKeep = new List<MaterialChannel>();

            /// <summary>
            /// A property whose value the Material swap copies from the renderer's current material
            /// onto the new one. If ShaderKeyword is set, that keyword is enabled on the new
            /// material first.
            /// </summary>
            [Serializable]
            public class MaterialChannel
            {
                public MaterialProperty Property;
                public string ShaderKeyword;

                public MaterialChannel(MaterialProperty Property, string ShaderKeyword)
                {
                    this.Property = Property;
                    this.ShaderKeyword = ShaderKeyword;
                }
            }

            /// <summary>
            /// A bit mask over a renderer's material slots, where bit i selects slot i. The default
            /// of 1 picks slot 0 only, and 5 picks slots 0 and 2.
            /// </summary>
            public int rendererMaterialIndices = 1;

            [Serializable]
            public class MaterialChannelInfo
            {
                public string ChannelName;
                public Vector2 TextureOffset;
                public Vector2 TextureScale;
            }

            /// <summary>
            /// When useAdvancedMaterialChannelInfo is set, Color and Texture swaps write to
            /// ChannelName instead of the default color or main texture. Texture swaps also apply
            /// its offset and scale.
            /// </summary>
            public MaterialChannelInfo advancedMaterialChannelInfo;
            public bool useAdvancedMaterialChannelInfo;
            public bool useAdvancedColorEmissionColor;

            [FormerlySerializedAs("serializable")]
            [SerializeField]
            private bool _isSerialized = true;

            public bool IsSerialized
            {
                get
                {
                    return _isSerialized;
                }
                set
                {
                    _isSerialized = value;
                }
            }

            /// <summary>
            /// Counts the list that matches swapTarget. That list alone decides whether swapping
            /// can happen and where cycling wraps.
            /// </summary>
            public int alternatesCount
            {
                get
                {
                    switch (swapTarget)
                    {
                        case SwapTarget.GameObject:
                            return alternateObjects.Count;
                        case SwapTarget.Material:
                            return alternateMaterials.Count;
                        case SwapTarget.Color:
                            return alternateColors.Count;
                        case SwapTarget.Texture:
                            return alternateTextures.Count;
                        default:
                            JalvirelDebug.LogError("Unknown alternates type.  Please contact the developers.");
                            return 0;
                    }
                }
            }

            /// <summary>
            /// Upgrades the targets once and then sets targetType to None, so later calls here and
            /// in PerformAction use the stored collection without upgrading. For GameObject swaps
            /// it reports each non-null alternate's active state. Otherwise it reports one
            /// MaterialState per selected material slot on each target's renderer.
            /// </summary>
            public IEnumerable<ItemState> GetCurrentStateOfAllTargets()
            {

                if (targetType != TargetType.None)
                {
                    SwapAlternatesTargets.Upgrade(targetType, SwapAlternatesTarget, SwapAlternatesTag, SwapAlternatesLayer);

                    targetType = TargetType.None;
                }

                if (swapTarget == SwapTarget.GameObject)
                {
                    // This is a deferred LINQ query, so the active states are read when the result
                    // is enumerated, not when the method returns.
                    return from go in alternateObjects where go != null select (ItemState)new ToggleState(go, go.activeSelf);
                }
                else
                {
                    var gameObjects = new List<GameObject>(SwapAlternatesTargets);
                    List<ItemState> materialStates = new List<ItemState>(gameObjects.Count * 4);
                    foreach (var currentSwapTarget in gameObjects)
                    {
                        if (currentSwapTarget == null)
                        {
                            continue;
                        }
                        var rend = currentSwapTarget.GetComponent<Renderer>();

                        if (rend == null)
                        {
                            continue;
                        }

                        // sharedMaterials gives the slot count here. Bits above the renderer's
                        // last slot are never visited.
                        for (int i = 0; i < rend.sharedMaterials.Length; i++)
                        {
                            int bitFlag = 1 << i;
                            if ((bitFlag & this.rendererMaterialIndices) == 0)
                            {
                                continue;
                            }
                            materialStates.Add(new MaterialState(rend, i));
                        }
                    }
                    return materialStates;
                }
            }

            /// <summary>
            /// Turns on the next (or the specified) alternate object, or swaps the material, color or texture
            /// on the selected material indices of the targets' renderers, recording the changes if serialized.
            /// </summary>
            public override void PerformAction()
            {
                // Clamps the specific entry into range, then either activates one alternate
                // GameObject or writes the alternate material, color or texture into the selected
                // slots of each target's renderer. Changes are recorded when IsSerialized is set.
                if (targetType != TargetType.None)
                {
                    SwapAlternatesTargets.Upgrade(targetType, SwapAlternatesTarget, SwapAlternatesTag, SwapAlternatesLayer);
                }

                // With an empty list for the current swapTarget, nothing is swapped.
                if (alternatesCount == 0)
                {
                    JalvirelDebug.LogError("The action is trying to swap alternates, but no alternates are defined.  Please define at least 1 alternate.");
                    return;
                }

                //we have a specific entry chosen and its index is bigger than the list allows
                if (alternatesSpecificEntry > -1 && alternatesSpecificEntry >= alternatesCount)
                {
                    JalvirelDebug.LogError("The action is trying to turn on index " + alternatesSpecificEntry + " in the alternate objects list, but the list only contains " + alternatesCount + " items!");
                    // The field itself is rewritten, so later calls use the clamped value without
                    // logging again. Example: an entry of 5 with 3 alternates becomes 2.
                    alternatesSpecificEntry = alternatesCount - 1; //last index = count - 1 
                }

                if (swapTarget == SwapTarget.GameObject)
                {
                    // A specific entry turns every alternate off, then turns that entry on and
                    // makes it the cycling position.
                    if (alternatesSpecificEntry > -1)
                    {
                        foreach (var go in alternateObjects)
                        {
                            go.SetActiveAndRecordChange(false, IsSerialized);
                        }
                        alternateObjects[alternatesSpecificEntry].SetActiveAndRecordChange(true, IsSerialized);
                        currentSwapIndex = alternatesSpecificEntry;
                    }
                    else
                    {
                        // Example: with 3 objects and currentSwapIndex 2, object 2 is turned off,
                        // the index wraps to 0 and object 0 is turned on. After a specific entry
                        // was used, cycling continues from that entry.
                        alternateObjects[currentSwapIndex].SetActiveAndRecordChange(false, IsSerialized);
                        currentSwapIndex++;
                        if (currentSwapIndex == alternateObjects.Count)
                        {
                            currentSwapIndex = 0;
                        }
                        alternateObjects[currentSwapIndex].SetActiveAndRecordChange(true, IsSerialized);
                    }
                }
                else
                {
                    var clonedTargets = new List<GameObject>(SwapAlternatesTargets);

                    // In Single mode a missing target stops the action, while a target without a
                    // Renderer only logs an error; the loop below then skips it.
                    if (SwapAlternatesTargets.targetType == ObjectCollection.TargetType.Single)
                    {
                        if (SwapAlternatesTargets.SingleObject == null)
                        {
                            JalvirelDebug.LogError("The action is set to swap alternates for a target, but no target has been defined.");
                            return;
                        }
                        if (SwapAlternatesTargets.SingleObject.GetComponent<Renderer>() == null)
                        {
                            JalvirelDebug.LogError("The action is trying to swap alternates, but the target doesn't have a Renderer.");
                        }
                    }

                    // Example: currentSwapIndex 1 with 3 alternates moves to 2, then to 0 on the
                    // next call. A specific entry is used as it is. The index moves once per call,
                    // so every target gets the same alternate.
                    currentSwapIndex = alternatesSpecificEntry > -1 ? alternatesSpecificEntry : (currentSwapIndex + 1) % alternatesCount;

                    foreach (var currentSwapTarget in clonedTargets)
                    {
                        if (currentSwapTarget == null)
                        {
                            continue;
                        }

                        var rend = currentSwapTarget.GetComponent<Renderer>();

                        if (rend == null)
                        {
                            continue;
                        }

                        // rend.materials gives instanced copies. They are edited in this array and
                        // assigned back in one step, so the renderer picks up any replaced slots.
                        Material[] materials = rend.materials;
                        Dictionary<int, Renderer> materialsChanged = new Dictionary<int, Renderer>();
                        // Checks up to 32 bits of the int mask. It stops at the first selected
                        // slot past the renderer's last material, since any higher bit would be
                        // out of range as well.
                        for (int i = 0; i < 32; i++)
                        {
                            int bitFlag = 1 << i;
                            if ((bitFlag & this.rendererMaterialIndices) == 0)
                            {
                                continue;
                            }

                            if (i >= materials.Length)
                            {
                                break;
                            }

                            if (swapTarget == SwapTarget.Material)
                            {

                                //Creating a new material (from the existing one) so we can assign new properties amongst the saved properties
                                var mat = new Material(alternateMaterials[currentSwapIndex]);

                                // The renderer's current material for this slot, which is the
                                // source of the channels listed in channelsToKeep.
                                Material currentMat = rend.materials[i];

                                foreach (MaterialChannel materialChannel in channelsToKeep)
                                {
                                    if (!materialChannel.ShaderKeyword.IsNullOrEmpty())
                                    {
                                        mat.EnableKeyword(materialChannel.ShaderKeyword);
                                    }

                                    JalvirelDebug.LogVerbose("Keyword " + materialChannel.ShaderKeyword + " enabled? " + mat.IsKeywordEnabled(materialChannel.ShaderKeyword));

                                    // Copies each kept property according to its type. Property
                                    // types not listed here are not copied.
                                    switch (materialChannel.Property.Type)
                                    {
                                        case MaterialPropertyType.Texture:
                                            mat.SetTexture(materialChannel.Property.Name, currentMat.GetTexture(materialChannel.Property.Name));
                                            // Offset and scale are copied inside a try, so a
                                            // failure there only logs a warning and the texture
                                            // copied just before stays on the new material.
                                            try
                                            {
                                                mat.SetTextureOffset(materialChannel.Property.Name, currentMat.GetTextureOffset(materialChannel.Property.Name));
                                                mat.SetTextureScale(materialChannel.Property.Name, currentMat.GetTextureScale(materialChannel.Property.Name));
                                            }
                                            catch (Exception e)
                                            {
                                                Debug.LogWarning("Exception when trying to change texture offset and scale for " + materialChannel.Property.Name + " during swap alternates:\n" + e.Message);
                                            }

                                            break;
                                        case MaterialPropertyType.Color:
                                            mat.SetColor(materialChannel.Property.Name, currentMat.GetColor(materialChannel.Property.Name));
                                            break;
                                        case MaterialPropertyType.Float:
                                            mat.SetFloat(materialChannel.Property.Name, currentMat.GetFloat(materialChannel.Property.Name));
                                            break;
                                        case MaterialPropertyType.Int:
                                            mat.SetInt(materialChannel.Property.Name, currentMat.GetInt(materialChannel.Property.Name));
                                            break;
                                        case MaterialPropertyType.Vector:
                                            mat.SetVector(materialChannel.Property.Name, currentMat.GetVector(materialChannel.Property.Name));
                                            break;
                                    }
                                }

                                materials[i] = mat;
                            }
                            else if (swapTarget == SwapTarget.Color)
                            {
                                if (useAdvancedMaterialChannelInfo)
                                {
                                    materials[i].SetColor(advancedMaterialChannelInfo.ChannelName, alternateColors[currentSwapIndex]);
                                }
                                else
                                {
                                    materials[i].color = alternateColors[currentSwapIndex];
                                }
                            }
                            else if (swapTarget == SwapTarget.Texture)
                            {
                                if (useAdvancedMaterialChannelInfo)
                                {
                                    materials[i].SetTexture(advancedMaterialChannelInfo.ChannelName, alternateTextures[currentSwapIndex]);
                                    materials[i].SetTextureOffset(advancedMaterialChannelInfo.ChannelName, advancedMaterialChannelInfo.TextureOffset);
                                    materials[i].SetTextureScale(advancedMaterialChannelInfo.ChannelName, advancedMaterialChannelInfo.TextureScale);
                                }
                                else
                                {
                                    materials[i].mainTexture = alternateTextures[currentSwapIndex];
                                }
                            }

                            // Each handled slot is noted once, since the loop visits distinct bit
                            // positions and Add would throw on a repeated key.
                            materialsChanged.Add(i, rend);
                        }
                        rend.materials = materials;

                        // Material changes are recorded straight to JalvirelSceneManager. The
                        // GameObject branch records through SetActiveAndRecordChange instead.
                        foreach (var materialIndexChanged in materialsChanged)
                        {
                            if (IsSerialized)
                            {
                                JalvirelSceneManager.Instance.AddModification(new MaterialState(rend, materialIndexChanged.Key));
                            }
                        }

                        // In Single mode only the first target is changed.
                        if (SwapAlternatesTargets.targetType == ObjectCollection.TargetType.Single)
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets target objects active, inactive or toggled. Lists are toggled as a whole based on
        /// their majority state, and changes are recorded through SetActiveAndRecordChange while
        /// IsSerialized is set.
        /// </summary>
        [Serializable]
        [ClassFormerlySerializedAsAttribute("Toggle Visibility")]
        //Later, additional parameters can be added, such as visibility vs. active state
        public class ToggleObject : JalvirelBaseActionType, ISerializableAction
        {
            [FormerlySerializedAs("visibilityToggleTarget")]
            public TargetType targetType;

            [FormerlySerializedAs("visibilityToggleType")]
            public JalvirelAction.ToggleType toggleType = JalvirelAction.ToggleType.Toggle; //We can always set this or turn it on or toggle it each time it is called, or we can set 'visible' or 'invisible' so it always satisfies a condition

            public GameObject visibilityObject;
            public string visibilityTag = "Untagged";
            public int visibilityLayer;

            public GameObjectCollection ToggleVisibilityTargets = new GameObjectCollection();

            /// <summary>
            /// Set only for non-Single targets, to the non-null objects of the latest call. Not
            /// serialized.
            /// </summary>
            [NonSerialized]
            public IEnumerable<GameObject> lastAffectedObjects;

            /// <summary>
            /// After each call this holds the state the targets were left in, and it is exposed
            /// through TargetIsVisible.
            /// </summary>
            private bool targetIsVisible = true;

            [SerializeField]
            [FormerlySerializedAs("serializable")]
            private bool _isSerialized = true;

            /// <summary>
            /// Refreshes the collection from the object, tag or layer when targetType is not None,
            /// then applies the toggle type to the single object or to every non-null object in the
            /// list.
            /// </summary>
            public override void PerformAction()
            {
                //Updating the list based on the target type - either by tag, layer, or individual object
                if (targetType != TargetType.None)
                {
                    ToggleVisibilityTargets.Upgrade(targetType, visibilityObject, visibilityTag, visibilityLayer);
                }

                var objectsInCollection = new List<GameObject>(ToggleVisibilityTargets);
                if (ToggleVisibilityTargets.targetType == ObjectCollection.TargetType.Single)
                {
                    // Single mode reads the first entry directly, so the collection must contain
                    // at least one entry.
                    if (objectsInCollection[0] != null)
                    {
                        ApplyToggleType(objectsInCollection[0], objectsInCollection[0].activeSelf);
                        // Read after ApplyToggleType, so it reflects the object's resulting state.
                        targetIsVisible = objectsInCollection[0].activeSelf;
                    }
                    else
                    {
                        JalvirelDebug.LogError("Trying to toggle visibility, but no target object has been set.");
                    }
                }
                else
                {
                    // Destroyed or unassigned entries are skipped, as in GetCurrentStateOfAllTargets.
                    lastAffectedObjects = objectsInCollection.Where(go => go != null).ToList();

                    //Checking for whether the majority of objects in the list are currently on or off to determine what to do
                    int inactiveCount = 0, activeCount = 0;
                    // Example: 3 active and 2 inactive objects make targetIsVisible true, so
                    // Toggle turns all five off. A tie counts as not visible, so Toggle turns
                    // everything on.
                    foreach (GameObject a in lastAffectedObjects)
                    {
                        if (a.activeSelf)
                        {
                            ++activeCount;
                        }
                        else
                        {
                            ++inactiveCount;
                        }
                    }
                    //Turn everything in the list off if most are on, and vice-versa
                    targetIsVisible = activeCount > inactiveCount;

                    foreach (var gameObject in lastAffectedObjects)
                    {
                        ApplyToggleType(gameObject, targetIsVisible);
                    }

                    // After the call this holds the state the objects were set to.
                    targetIsVisible = toggleType == ToggleType.Toggle ? !targetIsVisible : toggleType == ToggleType.SetOn;
                }
            }

            /// <summary>
            /// isActive is the state the decision is based on. For lists that is the majority state
            /// rather than the object's own. SetOn and SetOff ignore it.
            /// </summary>
            private void ApplyToggleType(GameObject go, bool isActive)
            {
                if ((toggleType == ToggleType.SetOn) || ((toggleType == ToggleType.Toggle) && !isActive))
                {
                    go.SetActiveAndRecordChange(true, IsSerialized);
                }
                else if ((toggleType == ToggleType.SetOff) || ((toggleType == ToggleType.Toggle) && isActive))
                {
                    go.SetActiveAndRecordChange(false, IsSerialized);
                }
            }

            /// <summary>
            /// Returns the active state of every object targeted by this action, so it can be restored when the scene loads.
            /// </summary>
            /// <returns></returns>
            public IEnumerable<ItemState> GetCurrentStateOfAllTargets()
            {
                // When recording is off, no state is reported.
                if (!IsSerialized)
                {
                    return Serialization.ISerializableActionUtils.EmptyItemStateList;
                }

                // Upgrades once and then clears targetType, as SwapAlternates does, so later
                // PerformAction calls no longer upgrade.
                if (targetType != TargetType.None)
                {
                    ToggleVisibilityTargets.Upgrade(targetType, visibilityObject, visibilityTag, visibilityLayer);

                    targetType = TargetType.None;
                }

                if (ToggleVisibilityTargets.targetType == ObjectCollection.TargetType.Single)
                {
                    if (ToggleVisibilityTargets.Objects[0] != null)
                    {
                        return new ItemState[]{
                        new ToggleState(ToggleVisibilityTargets.Objects[0], ToggleVisibilityTargets.Objects[0].activeSelf)
                    };
                    }
                    else
                    {
                        return ISerializableActionUtils.EmptyItemStateList;
                    }
                }
                else if (ToggleVisibilityTargets.targetType == ObjectCollection.TargetType.List)
                {
                    //Null objects are skipped so they aren't treated as objects missing from the scene
                    var states = new List<ItemState>();
                    // List mode skips null entries. The layer, tag and group branches below report
                    // the objects those searches find at call time, through deferred queries.
                    foreach(var go in ToggleVisibilityTargets.Objects)
                    {
                        if (go != null)
                            states.Add(new ToggleState(go, go.activeSelf));
                    }
                    return states;
                }
                else if (ToggleVisibilityTargets.targetType == ObjectCollection.TargetType.ByLayer)
                {
                    return from go in Utils.FindObjectsWithLayer<GameObject>(ToggleVisibilityTargets.Layer) select (ItemState)new ToggleState(go, go.activeSelf);
                }
                else if (ToggleVisibilityTargets.targetType == ObjectCollection.TargetType.ByTag)
                {
                    return from go in Utils.FindObjectsWithTag<GameObject>(ToggleVisibilityTargets.Tag) select (ItemState)new ToggleState(go, go.activeSelf);
                }
                else if (ToggleVisibilityTargets.targetType == ObjectCollection.TargetType.ByGroup)
                {
                    // The group is resolved by name through the groups database, and the objects
                    // in that group are found when the query is enumerated.
                    return from go in Utils.FindObjectsWithGroup<GameObject>(Assets.GroupsDatabase.groupDatabaseInstance.GetOrAddGroupByName(ToggleVisibilityTargets.Group)) select (ItemState)new ToggleState(go, go.activeSelf);
                }
                else
                {
                    Debug.LogError("Unknown visibility toggle target type!");
                    // Callers receive null rather than an empty list for an unrecognised target
                    // type.
                    return null;
                }
            }

            public bool IsSerialized
            {
                get
                {
                    return _isSerialized;
                }
                set
                {
                    _isSerialized = value;
                }
            }

            public bool TargetIsVisible
            {
                get
                {
                    return targetIsVisible;
                }
            }
        }

        /// <summary>
        /// None is the last value, so a field of this type that is left unset holds SingleObject,
        /// the zero value.
        /// </summary>
        [TypeTooltip("What this applies to.  Can be a single object in the hierarchy, all objects on a layer, or all objects with a tag.")]
        public enum TargetType { SingleObject, ByLayer, ByTag, None }

        /// <summary>
        /// Toggle is the zero value, so ToggleType fields that are not initialised, such as
        /// Animate.toggleType, start as Toggle.
        /// </summary>
        [TypeTooltip("Three possible actions: turn on, turn off, or toggle between on and off.")]
        public enum ToggleType { Toggle, SetOn, SetOff }
    }
}
