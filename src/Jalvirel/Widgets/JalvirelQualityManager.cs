/*
 * Reduces rendering cost based on camera position and frame rate. When the main camera moves,
 * tag-based groups of lights and renderers keep only the nearest MaxCount within Radius switched
 * on. Lights fade over a second, while renderers toggle at once. When quality control is enabled,
 * each frame's smoothed FPS is sampled against bounds derived from TargetFPS. Once three seconds
 * of samples exist, the quality level steps down or up if enough samples miss the bound. After a
 * change, samples are cleared and sampling pauses for a second.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Jalvirel.Widgets
{
	public class JalvirelQualityManager : JalvirelModule {

		public enum Adjustment {
			/// <summary>
			/// Bit values, so several adjustments can be set together in AdjustmentsToMake.
			/// </summary>
			ControlLights = 1 << 0,
			Control3DModels = 1 << 1,
			ControlQualitySettings = 1 << 2,
		}
		public Adjustment AdjustmentsToMake;

		/// <summary>
		/// How far FPS must fall below or rise above TargetFPS; Update maps each value to a fixed
		/// multiplier.
		/// </summary>
		public enum Percentage {AtAll=0, FivePercent=5, TenPercent=10,TwentyFivePercent=25, FiftyPercent=50}
		public Percentage PercentageToLower;
		public Percentage PercentageToRaise;

		/// <summary>
		/// Share of sampled frames, in percent, that must miss the bound; ASingleFrame acts on the
		/// current frame alone.
		/// </summary>
		public enum Time {ASingleFrame=0, TenPercentOfFrames=10, TwentyFivePercentOfFrames=25, FiftyPercentOfFrames=50, SeventyFivePercentOfFrames=75, NinetyPercentOfFrames=90, OneHundredPercentOfFrames=100}
		public Time FractionToLower;
		public Time FractionToRaise;

		public int TargetFPS = 90;

		struct SampledFrame {
			public float FPS;
			public bool isBelowMin, isAboveMax;
			public float timestamp;

			public SampledFrame(float FPS, bool isAboveMax, bool isBelowMin, float timestamp) {
				this.FPS = FPS;
				this.isAboveMax = isAboveMax;
				this.isBelowMin = isBelowMin;
				this.timestamp = timestamp;
			}
		};
		private Queue<SampledFrame> sampledFrames = new Queue<SampledFrame>();
		/// <summary>
		/// Starting at 1 means no sample is taken before two seconds of play time.
		/// </summary>
		float LastChangedQualityTime = 1f;

		public bool ApplyExpensiveQualityLevelChanges;

		public List<ObjectGroup > LightGroupsByTag = new List<ObjectGroup >();
		public List<ObjectGroup > RendererGroupsByTag = new List<ObjectGroup >();

		Vector3 prevPos;

		public override void Start() {
			// A far-off start value makes the first Update count as a move, so every group gets
			// its initial state.
			prevPos = Vector3.one * float.MinValue;
			foreach (var grp in LightGroupsByTag)
				grp.Setup<Light>();
			foreach (var grp in RendererGroupsByTag)
				grp.Setup<Renderer>();
		}

		public override void Update() {
			var trans = JalvirelPlayerManager.MainCameraTrans;
			var pos = trans.position;
			// Groups are re-sorted only when the camera has moved.
			if (pos != prevPos) {
				if (AdjustmentsToMake.ContainsValue(Adjustment.ControlLights)) {
					foreach (var grp in LightGroupsByTag)
						grp.UpdateObjectState(pos);
				}
				if (AdjustmentsToMake.ContainsValue(Adjustment.Control3DModels)) {
					foreach (var grp in RendererGroupsByTag)
						grp.UpdateObjectState(pos);
				}
				prevPos = pos;
			}
			if (!AdjustmentsToMake.ContainsValue(Adjustment.ControlQualitySettings))
				return;
			var FPSThisFrame = 1f/UnityEngine.Time.smoothDeltaTime;
			float minFPS, maxFPS;
			// With TargetFPS 90, TenPercent to lower and TwentyFivePercent to raise give minFPS 81
			// and maxFPS 112.5.
			switch(PercentageToLower) {
				case (Percentage.AtAll):
					minFPS = TargetFPS;
					break;
				case (Percentage.FivePercent):
					minFPS = TargetFPS * 0.95f;
					break;
				case (Percentage.TenPercent):
					minFPS = TargetFPS * 0.9f;
					break;
				case (Percentage.TwentyFivePercent):
					minFPS = TargetFPS * 0.75f;
					break;
				case (Percentage.FiftyPercent):
					minFPS = TargetFPS * 0.5f;
					break;
				default:
					throw new System.Exception("Undefined percentage for quality manager - let the developers know to fix it.");
			}
			switch(PercentageToRaise) {
				case (Percentage.AtAll):
					maxFPS = TargetFPS;
					break;
				case (Percentage.FivePercent):
					maxFPS = TargetFPS * 1.05f;
					break;
				case (Percentage.TenPercent):
					maxFPS = TargetFPS * 1.1f;
					break;
				case (Percentage.TwentyFivePercent):
					maxFPS = TargetFPS * 1.25f;
					break;
				case (Percentage.FiftyPercent):
					maxFPS = TargetFPS * 1.5f;
					break;
				default:
					throw new System.Exception("Undefined percentage for quality manager - let the developers know to fix it.");
			}
			CheckToLowerQuality(FPSThisFrame, minFPS, maxFPS);
		}

		private void CheckToLowerQuality(float FPSThisFrame, float minFPS, float maxFPS) {
			// For a second after each quality change nothing is sampled, so the new level is not
			// judged by frames from the old one.
			if (UnityEngine.Time.time < LastChangedQualityTime + 1)
				return;
			var isBelowMin = FPSThisFrame < minFPS;
			var isAboveMax = FPSThisFrame > maxFPS;
			// Frames within bounds are queued too, so the fractions below are out of all sampled
			// frames.
			sampledFrames.Enqueue(new SampledFrame(FPSThisFrame, isAboveMax, isBelowMin, UnityEngine.Time.time));
			//first, once we have 3 seconds, make a decision by sampling the frames.
			if (sampledFrames.Peek().timestamp < UnityEngine.Time.time - 3) {
				// The current frame must itself miss the bound before the share of matching
				// samples is checked.
				if (isBelowMin) {
					if (FractionToLower==0)
						LowerQuality();
					else {
						// For example, 200 samples with 60 below the minimum give 0.3, which beats
						// TwentyFivePercentOfFrames. Exactly 25% would not, since the test is
						// strict.
						var average = (float)sampledFrames.Aggregate(0, (count, frame) => count + (frame.isBelowMin ? 1 : 0))/sampledFrames.Count;
						if (average*100 > (int)FractionToLower) {
							LowerQuality();
						}
					}
				}
				else if (isAboveMax) {
					if (FractionToRaise==0)
						RaiseQuality();
					else {
						var average = (float)sampledFrames.Aggregate(0, (count, frame) => count + (frame.isAboveMax ? 1 : 0))/sampledFrames.Count;
						if (average*100 > (int)FractionToRaise) {
							RaiseQuality();
						}
					}
				}

				//dequeue anything older than 4 seconds
			}
			// Samples older than four seconds are dropped. The loop cannot empty the queue because
			// the sample just added carries the current time.
			if (sampledFrames.Count > 0 && sampledFrames.Peek().timestamp < UnityEngine.Time.time - 4) {
				while (sampledFrames.Peek().timestamp < UnityEngine.Time.time - 4) {
					sampledFrames.Dequeue();
				}
			}
		}

		private void LowerQuality() {
			var quality = QualitySettings.GetQualityLevel();
			// At the lowest level nothing changes, and samples and timer are kept.
			if (quality > 0) {
				JalvirelDebug.Log("Lowering the quality settings because of low framerate from " + QualitySettings.names[quality] + " to " + QualitySettings.names[quality-1]);
				QualitySettings.DecreaseLevel(ApplyExpensiveQualityLevelChanges);
				// Clearing means the next decision needs three fresh seconds of samples.
				sampledFrames.Clear();
				LastChangedQualityTime = UnityEngine.Time.time;
			}
		}

		private void RaiseQuality() {
			var quality = QualitySettings.GetQualityLevel();
			// The highest level is the last index of QualitySettings.names.
			if (quality < QualitySettings.names.Length-1) {
				JalvirelDebug.Log("Raising the quality settings because of high framerate from " + QualitySettings.names[quality] + " to " + QualitySettings.names[quality+1]);
				QualitySettings.IncreaseLevel(ApplyExpensiveQualityLevelChanges);
				sampledFrames.Clear();
				LastChangedQualityTime = UnityEngine.Time.time;
			}
		}

		[System.Serializable]
		public class ObjectGroup
		{
			public string Tag;
			[SerializeField]
			private float _radius;
			public float Radius {
				get {return _radius;}
				// Setting Radius updates SqrRadius directly; the rule that zero or less means
				// unlimited is applied in Setup.
				set {_radius = value; SqrRadius = _radius*_radius;}
			}
			public float SqrRadius {get; private set;}

			public int MaxCount;

			private IndexedTransform[] transforms;
			public Component[] components;
			public float[] lightMaxIntensities;
			//cancel these if the other method starts up, this will enable quicker direction change from fading in to fading out.
			public Task[] fadeInTasks;
			public Task[] fadeOutTasks;

			public void Setup<T>() where T: Component
			{
				// A radius of zero or less means unlimited.
				if (_radius <= 0) {
					SqrRadius = float.MaxValue;
				} else {
					SqrRadius = _radius*_radius;
				}

				// Collects objects of type T whose tag equals Tag; every array below is indexed in
				// this order.
				this.components = GameObject.FindObjectsOfType<T>().Where(o => o.tag == Tag).ToArray();
				JalvirelDebug.LogVerbose("Got " + components.Length + " " + typeof(T).Name + "s");
				this.transforms = new IndexedTransform[components.Length];
				this.fadeInTasks = new Task[components.Length];
				this.fadeOutTasks = new Task[components.Length];
				bool isLight = typeof(T) == typeof(Light);
				if (isLight)
					lightMaxIntensities = new float[components.Length];
				for (int i = 0; i < components.Length; ++i) {
					this.transforms[i] = new IndexedTransform{transform = components[i].transform, originalIndex = i};
					if (isLight)
						lightMaxIntensities[i] = (components[i] as Light).intensity;
				}
			}

			public void UpdateObjectState(Vector3 position) {
				if (components.Length == 0)
					return;
				var isLight = components[0] is Light;
				var count = 0f;
				// The int.MaxValue replacement is written back to the field, so it persists.
				if (MaxCount <= 0)
					MaxCount = int.MaxValue;
				// The sort key also stores each distance for reuse in the loop. OrderBy is lazy,
				// so this runs when the foreach starts.
				var ts = transforms.OrderBy(t => {t.sqrDistance = Vector3.SqrMagnitude(t.transform.position - position); return t.sqrDistance;});
				// Once one object fails, every farther object is switched off. With MaxCount 2,
				// the third nearest and beyond are off even if within Radius.
				var enable = true;
				foreach (var t in ts) {
					var index = t.originalIndex;
					//only enable the next up to max. make sure we only enable if something up higher in the list is disabled.
					if (enable && count++ < MaxCount && t.sqrDistance < SqrRadius) {
						if (!isLight) {
							(components[index] as Renderer).enabled = true;
						} else {
							if (fadeOutTasks[index] != null) {
								fadeOutTasks[index].Stop();
								fadeOutTasks[index] = null;
							}
							// A light already mid fade-in keeps its task, and one already on at
							// full intensity starts none.
							if (fadeInTasks[index] == null) {
								var light = (components[index] as Light);
								if (!light.enabled || light.intensity != lightMaxIntensities[index])
									fadeInTasks[index] = new Task(fadeLight(light, lightMaxIntensities[index], index));
							}
						}
					} else {
						enable = false;
						if (!isLight) {
							(components[index] as Renderer).enabled = false;
						} else {
							if (fadeInTasks[index] != null) {
								fadeInTasks[index].Stop();
								fadeInTasks[index] = null;
							}
							if (fadeOutTasks[index] == null) {
								var light = (components[index] as Light);
								// Lights already at zero start no fade-out.
								if (light.intensity != 0)
									fadeOutTasks[index] = new Task(fadeLight(light, 0, index));
							}
						}
					}
				}
			}

			class IndexedTransform
			{
				public Transform transform;
				public int originalIndex;
				public float sqrDistance;
			}

			/// <summary>
			/// Each frame it lerps from the starting intensity by elapsed seconds. Half a second
			/// into a fade from 2 to 0, the intensity is 1.
			/// </summary>
			public IEnumerator fadeLight(Light light, float to, int index) {
				var from = light.intensity;
				// Fade-ins enable the light first so the rise is visible; fade-outs disable it
				// only after reaching zero.
				if (to > 0)
					light.enabled = true;

				float time = UnityEngine.Time.time;
				float amount;
				while ((amount = UnityEngine.Time.time - time) < 1) {
					light.intensity = Mathf.Lerp(from, to, amount);
					yield return null;
				}
				light.intensity = to;
				if (to == 0)
					light.enabled = false;

				// Clearing both slots lets a later UpdateObjectState start a new fade for this
				// light.
				fadeOutTasks[index] = null;
				fadeInTasks[index] = null;
			}
		}

	}

}
