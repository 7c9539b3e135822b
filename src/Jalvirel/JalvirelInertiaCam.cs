using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Jalvirel
{
	/// <summary>
	///   <para>Orbital script that makes a camera rotate around a given point, includes inertia adjustments and multi-point transitions.</para>
	/// </summary>
	public class JalvirelInertiaCam : JalvirelComponent
	{
		/// <summary>
		///   <para>Horizontal speed.</para>
		/// </summary>
		public float xSpeed = 10f;
		/// <summary>
		///   <para>The speed that makes the camera respond to click and drag events.</para>
		/// </summary>
		public float ySpeed = 10f;
		/// <summary>
		///   <para>Zoom speed.</para>
		/// </summary>
		public float zoomSpeed = 10f;
		/// <summary>
		///   <para>Are manual controls enabled?</para>
		/// </summary>
		public bool userInputEnabled = true;
		/// <summary>
		///   <para>Controls how quickly the speed of the camera goes to 0.</para>
		/// </summary>
		public float inertiaFalloff = 0.33f;
		/// <summary>
		///   <para>Controls how fast the camera reacts to new input commands, and how quick it realizes inputs have stopped.</para>
		/// </summary>
		public float inertiaSmoothing = 0.25f;
		/// <summary>
		///   <para>Public getter and setter to read and control points the camera is orbiting around.</para>
		/// </summary>
		[SerializeField]
		private JalvirelCameraOrbitPoint orbitPoint;
		/// <summary>
		/// Non-null while a transition runs; UpdateCamera skips its normal positioning until the
		/// coroutine clears it.
		/// </summary>
		private Task orbitPointTransitionTask;
		/// <summary>
		///   <para>Distance of the camera from the orbit point.</para>
		/// </summary>
		[SerializeField]
		private float _distance;
		/// <summary>
		///   <para>Horizontal angle.</para>
		/// </summary>
		[SerializeField]
		private float xAngle;
		/// <summary>
		///   <para>Vertical angle.</para>
		/// </summary>
		[SerializeField]
		private float yAngle;
		private Vector2 currentMoveSpeed;
		private float currentZoomSpeed;
		/// <summary>
		/// Also used as the frame-time cap and as the speed cut-off in Update, not only as a zoom
		/// factor.
		/// </summary>
		private const float zoomSpeedMultiplier = 0.1f;

		/// <summary>
		///   <para>Gets instantiating script object type.</para>
		/// </summary>
		public static JalvirelInertiaCam Instance;
		
		/// <summary>
		///   <para>Public getter and setter to read and control points the camera is orbiting around.</para>
		/// </summary>
		public JalvirelCameraOrbitPoint OrbitPoint
		{
			set
			{
				// Surfaces always pass this check because a new click on the same surface moves
				// its centre.
				if (this.orbitPoint != value || this.orbitPoint is JalvirelCameraOrbitSurface)
				{
					// Only starts coroutines in play mode; in the editor the point is swapped at
					// once.
					if (Application.isPlaying)
					{
						// Input stays off until TransitionToNewOrbitObject ends, so dragging
						// cannot fight the transition.
						this.userInputEnabled = false;
						// Stops any running transition before starting a new one, so two
						// coroutines never move the camera at once.
						TaskUtils.StopIfExists(this.orbitPointTransitionTask);
						// Receives the old point before the field is overwritten below, so the
						// transition knows where it starts.
						this.orbitPointTransitionTask = new Task(this.TransitionToNewOrbitObject(this.orbitPoint, 
                                                                                                 value));
					}
					this.orbitPoint = value;
				}
			}
			get
			{
				return this.orbitPoint;
			}
		}
		/// <summary>
		///   <para>Distance of the camera from the orbit point.</para>
		/// </summary>
		public float distance
		{
			set
			{
				this._distance = value;
				// Every setter repositions the camera right away and re-clamps the values against
				// the orbit point's limits.
				this.UpdateCamera();
			}
			get
			{
				return this._distance;
			}
		}
		/// <summary>
		///   <para>Horizontal angle.</para>
		/// </summary>
		public float XAngle
		{
			set
			{
				this.xAngle = value;
				this.UpdateCamera();
			}
			get
			{
				return this.xAngle;
			}
		}
		/// <summary>
		///   <para>Vertical angle.</para>
		/// </summary>
		public float YAngle
		{
			set
			{
				this.yAngle = value;
				this.UpdateCamera();
			}
			get
			{
				return this.yAngle;
			}
		}
		private void OnEnable()
		{
			JalvirelInertiaCam.Instance = this;
			this.UpdateCamera();
		}
		private void Update()
		{
			// Caps the step at 0.1 s so a long frame cannot cause a large jump.
			float deltaTimeInFrame = Mathf.Min(Time.deltaTime, zoomSpeedMultiplier);
			bool mouseDown = Input.GetMouseButton(0);
			float scroll = Input.GetAxis("Mouse ScrollWheel");
			// The square root softens large scroll values but keeps their sign, e.g. -0.25 becomes
			// -0.5.
			scroll = Mathf.Sqrt(Mathf.Abs(scroll)) * Mathf.Sign(scroll);
			if (this.userInputEnabled && (mouseDown || scroll != 0))
			{
				// Exponential smoothing: with 0.25, each frame moves the speed a quarter of the
				// way toward the new input.
				this.currentZoomSpeed = scroll * inertiaSmoothing + this.currentZoomSpeed * (1 - inertiaSmoothing);
				Vector2 newMoveSpeed = mouseDown ? new Vector2(
					Input.GetAxis("Mouse X") * xSpeed,
					Input.GetAxis("Mouse Y") * ySpeed) : Vector2.zero;
				this.currentMoveSpeed = newMoveSpeed * inertiaSmoothing + this.currentMoveSpeed * (1 - inertiaSmoothing);
			} 
			else
			{
				// Falloff scales with frame time, so decay is roughly the same at any frame rate.
				this.currentMoveSpeed -= this.currentMoveSpeed * inertiaFalloff * Time.deltaTime;
				// Compares squared magnitude against 0.1, so speeds below about 0.32 stop outright
				// instead of drifting forever.
				if (this.currentMoveSpeed.sqrMagnitude < zoomSpeedMultiplier)
				{
					this.currentMoveSpeed = Vector2.zero;
				}
				this.currentZoomSpeed -= this.currentZoomSpeed * inertiaFalloff * Time.deltaTime;
				if (Mathf.Abs(this.currentZoomSpeed) < zoomSpeedMultiplier)
				{
					this.currentZoomSpeed = 0;
				}
			}
			if (this.currentMoveSpeed != Vector2.zero || this.currentZoomSpeed != 0)
			{
				this.UpdateCamera(this.currentMoveSpeed * deltaTimeInFrame,
					this.currentZoomSpeed * deltaTimeInFrame);
			}
		}
		private void UpdateCamera()
		{
			if (this.orbitPointTransitionTask == null)
			{
				this._updateCameraInternal(this.orbitPoint);
			}
		}
		private void UpdateCamera(Vector2 deltaPos, float deltaDistance)
		{
			// The speed already includes xSpeed and ySpeed, so drag input ends up scaled by the
			// square of each.
			this.xAngle += deltaPos.x * xSpeed;
			this.yAngle -= deltaPos.y * ySpeed;
			// With zoomSpeed 10 the factor ranges from 0.2 to 1.8, so one step can never make the
			// distance zero or negative.
			this.distance *= 1 - Mathf.Clamp(deltaDistance, -0.8f, 0.4f) * zoomSpeed * 
                zoomSpeedMultiplier;
			this.UpdateCamera();
		}
		private IEnumerator TransitionToNewOrbitObject(JalvirelCameraOrbitPoint oldPoint, JalvirelCameraOrbitPoint newPoint)
		{
			var transitionStart = Time.time;
			while (true)
			{
				float transitionAmount = Time.time - transitionStart;
				// The transition always lasts one second of game time.
				if (transitionAmount >= 1f)
				{
					break;
				}
				this._updateCameraInternal(oldPoint, newPoint, 
                                                     Mathf.Sin(transitionAmount * Mathf.PI / 2));
				yield return null;
			}
			this.userInputEnabled = true;
			// Clearing the task lets UpdateCamera position the camera normally again.
			this.orbitPointTransitionTask = null;
		}
		private void _updateCameraInternal(JalvirelCameraOrbitPoint orbitPoint,
            JalvirelCameraOrbitPoint secondOrbitPoint = null, float transition = 0)
		{
			if (orbitPoint == null)
				orbitPoint = secondOrbitPoint;
			if (orbitPoint == null)
			{
				if (Application.isPlaying)
				{
					JalvirelDebug.LogWarning(
                        "The camera can't update its position because no orbit point has been set up", 
                        base.gameObject);
				}
				return;
			}
			Vector3 orbitPosition;
			if (secondOrbitPoint == null)
			{
				secondOrbitPoint = orbitPoint;
				orbitPosition = orbitPoint.absoluteOrbitPosition;
			}
			else if (secondOrbitPoint == orbitPoint && orbitPoint is JalvirelCameraOrbitSurface)
			{
				orbitPosition = Vector3.Lerp((orbitPoint as JalvirelCameraOrbitSurface)
					.previousAbsoluteOrbitPosition, orbitPoint.absoluteOrbitPosition, transition);
			}
			else
			{
				orbitPosition = Vector3.Lerp(orbitPoint.absoluteOrbitPosition, 
                                             secondOrbitPoint.absoluteOrbitPosition, transition);
			}
			// The angle and distance limits are blended too, so a point with tighter limits pulls
			// the camera in gradually.
			this.yAngle = Mathf.Clamp(this.yAngle, Mathf.Lerp(orbitPoint.yMin, 
                                                              secondOrbitPoint.yMin, transition), 
                                      Mathf.Lerp(orbitPoint.yMax, 
                                                 secondOrbitPoint.yMax, transition));
			this._distance = Mathf.Clamp(this._distance, Mathf.Lerp(orbitPoint.minDistance, 
                                                                    secondOrbitPoint.minDistance, 
                                                                    transition), 
                                         Mathf.Lerp(orbitPoint.maxDistance, 
                                                                    secondOrbitPoint.maxDistance, 
                                                                    transition));
			Quaternion rotation = Quaternion.Euler(this.yAngle, this.xAngle, 0);
			base.transform.rotation = rotation;
			// Places the camera on the orbit sphere behind the rotation, at the clamped distance.
			base.transform.position = orbitPosition + rotation * Vector3.back * this.distance;
		}
	}
}
