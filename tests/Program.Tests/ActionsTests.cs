// Area 2: actions, triggers, sequences, tasks and scene state (analysis/jobs-actions.md, core J19).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Jalvirel;
using Jalvirel.Serialization;
using JsonFx.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Program.Tests
{
    public class ActionsTests : EngineTest
    {
        // An object built as a scene holds it: inactive while its components and fields are set, then activated.
        static GameObject Make(string name, Transform parent = null, bool active = true, Action<GameObject> setup = null)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            if (parent != null) go.transform.SetParent(parent, false);
            setup?.Invoke(go);
            go.SetActive(active);
            return go;
        }

        static T WithId<T>(T go) where T : UnityEngine.Object
        {
            var g = go as GameObject ?? (go as Component).gameObject;
            if (g.GetComponent<UniqueId>() == null) g.AddComponent<UniqueId>();
            return go;
        }

        static HashSet<ItemState> Mods => JalvirelSceneManager.Instance.GetSceneModifications();

        [Theory]
        [InlineData("Animate")]
        [InlineData("CallMethod")]
        [InlineData("CreateOrDestroy")]
        [InlineData("Empty")]
        [InlineData("JumpToTarget")]
        [InlineData("ManageCanvas")]
        [InlineData("MoveRotateScale")]
        [InlineData("PlayAudio")]
        [InlineData("PlayVideo")]
        [InlineData("SceneManagement")]
        [InlineData("SwapAlternates")]
        [InlineData("ToggleObject")]
        public void EachActionTypeRunsThroughTheWrapperItsCallerBuilds(string type)
        {
            int finished = 0;
            Func<bool> check, during = () => true;
            JalvirelAction action;
            switch (type)
            {
                case "Animate":
                {
                    Animator animator = null;
                    Make("Door", setup: go =>
                    {
                        animator = go.AddComponent<Animator>();
                        animator.AddParameter("Open", AnimatorControllerParameterType.Bool);
                        animator.AddState("Closed");
                    });
                    action = new JalvirelAction(new JalvirelAction.Animate
                    {
                        animator = animator, actionToPerform = JalvirelAction.Animate.ActionType.SetParameter,
                        parameterType = AnimatorControllerParameterType.Bool, parameterName = "Open", boolVal = JalvirelAction.ToggleType.SetOn
                    });
                    check = () => animator.GetBool("Open");
                    break;
                }
                case "CallMethod":
                {
                    int calls = 0;
                    var data = new JalvirelAction.CallMethod();
                    data.m_OnAction.AddListener(() => calls++);
                    action = new JalvirelAction(data);
                    check = () => calls == 1;
                    break;
                }
                case "CreateOrDestroy":
                {
                    var prefab = WithId(EngineHost.CreatePrefab("Chair"));
                    var room = WithId(Make("Room")).transform;
                    room.position = new Vector3(5, 0, 0);
                    var data = new JalvirelAction.CreateOrDestroy { parentTransform = room };
                    data.PrefabCollection.SingleObject = prefab;
                    action = new JalvirelAction(data);
                    check = () => room.childCount == 1 && room.GetChild(0).GetComponent<UniqueId>() != null
                        && room.GetChild(0).position == new Vector3(5, 0, 0)
                        && Mods.OfType<CreateDestroyState>().Single().cloneId == room.GetChild(0).gameObject.GetUniqueId();
                    break;
                }
                case "Empty":
                    action = new JalvirelAction();
                    check = () => action.ActionType == typeof(JalvirelAction.Empty);
                    break;
                case "JumpToTarget":
                {
                    var player = Make("Player", setup: go => go.tag = "Player");
                    Make("Main Camera", player.transform, setup: go => { go.tag = "MainCamera"; go.AddComponent<Camera>(); });
                    var target = Make("Spot").transform;
                    target.position = new Vector3(1, 0, 2);
                    target.rotation = Quaternion.Euler(0, 90, 0);
                    action = new JalvirelAction(new JalvirelAction.JumpToTarget
                    {
                        jumpType = JalvirelAction.JumpToTarget.JumpType.MoveAndRotateCurrentPlayer, jumpTarget = target, fadeBeforeJump = false
                    });
                    check = () => player.transform.position == new Vector3(1, 0, 2) && Quaternion.Angle(player.transform.rotation, target.rotation) < 0.01f;
                    break;
                }
                case "ManageCanvas":
                {
                    JalvirelMenu menu = null;
                    var menuObject = Make("Menu", setup: go => { go.AddComponent<Canvas>(); menu = go.AddComponent<JalvirelMenu>(); });
                    menu.expandedUIRoot = Make("Expanded", menuObject.transform, active: false);
                    var data = new JalvirelAction.ManageCanvas { canvasToggleType = JalvirelAction.ToggleType.SetOn };
                    data.ManageCanvasTargets.SingleObject = menu;
                    action = new JalvirelAction(data);
                    check = () => menu.expandedUIRoot.activeSelf;
                    break;
                }
                case "MoveRotateScale":
                {
                    var box = WithId(Make("Box")).transform;
                    var data = new JalvirelAction.MoveRotateScale
                    {
                        targetType = JalvirelAction.TargetType.None, positionParameter = new Vector3(1, 2, 3),
                        parametersToChange = JalvirelAction.MoveRotateScale.ChangeParameter.Position, Space = Space.World
                    };
                    data.MoveRotateScaleTargets.SingleObject = box;
                    action = new JalvirelAction(data);
                    check = () => box.position == new Vector3(1, 2, 3) && Mods.OfType<TransformState>().Single().guid == box.gameObject.GetUniqueId();
                    break;
                }
                case "PlayAudio":
                {
                    var clip = AudioClip.Create("Chime", 4410, 1, 44100, false);
                    action = new JalvirelAction(new JalvirelAction.PlayAudio { audioClip = clip, audioMode = JalvirelAction.PlayAudio.AudioMode.PlayEveryTime });
                    during = () => UnityEngine.Object.FindObjectsOfType<AudioSource>().Any(s => s.clip == clip && s.isPlaying) && finished == 0;
                    check = () => UnityEngine.Object.FindObjectsOfType<AudioSource>().All(s => !s.isPlaying);
                    break;
                }
                case "PlayVideo":
                {
                    var movie = new MovieTexture(0.2f);
                    Renderer screen = null;
                    Make("Screen", setup: go => { screen = go.AddComponent<MeshRenderer>(); screen.material = new Material(Shader.Find("Standard")); });
                    var data = new JalvirelAction.PlayVideo { videoClip = movie, videoMode = JalvirelAction.PlayVideo.VideoMode.PlayEveryTime, videoTargetType = JalvirelAction.TargetType.None };
                    data.VideoTargets.SingleObject = screen;
                    action = new JalvirelAction(data);
                    during = () => movie.isPlaying && screen.material.mainTexture == movie && finished == 0;
                    check = () => !movie.isPlaying && screen.material.mainTexture == null;
                    break;
                }
                case "SceneManagement":
                {
                    EngineHost.RegisterScene("Gallery", () => new GameObject("Gallery floor"));
                    var field = new SceneField();
                    typeof(SceneField).GetField("m_SceneName", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(field, "Gallery");
                    action = new JalvirelAction(new JalvirelAction.SceneManagement { SceneToLoad = field });
                    check = () => SceneManager.GetActiveScene().name == "Gallery" && GameObject.Find("Gallery floor") != null;
                    break;
                }
                case "SwapAlternates":
                {
                    var a = WithId(Make("Sofa A"));
                    var b = WithId(Make("Sofa B", active: false));
                    action = new JalvirelAction(new JalvirelAction.SwapAlternates { alternateObjects = { a, b } });
                    check = () => !a.activeSelf && b.activeSelf && Mods.OfType<ToggleState>().Count() == 2;
                    break;
                }
                default:
                {
                    var lamp = WithId(Make("Lamp"));
                    var data = new JalvirelAction.ToggleObject();
                    data.ToggleVisibilityTargets.SingleObject = lamp;
                    action = new JalvirelAction(data);
                    check = () => !lamp.activeSelf && Mods.OfType<ToggleState>().Single().isOn == false;
                    break;
                }
            }

            action.PerformAction(() => finished++);
            EngineHost.Step(2);
            Assert.True(during(), type + " did not start");
            EngineHost.Step(30);

            Assert.True(check(), type + " did not give its result");
            Assert.Equal(1, finished);
            Assert.True(!Log.Contains("Exception"), Log);
        }
    }
}
