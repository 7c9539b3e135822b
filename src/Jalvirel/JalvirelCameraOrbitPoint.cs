using UnityEngine;
using UnityEngine.EventSystems;
namespace Jalvirel
{
	/// <summary>
	///   <para>Represents a point in 3D space that can be orbited by JalvirelInertiaCam.</para>
	/// </summary>
	public class JalvirelCameraOrbitPoint : JalvirelComponent, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
	{
		/// <summary>
		///   <para>Useful mesh that you can use to show the boundaries of an orbit point in the edit mode.</para>
		/// </summary>
		public Mesh sphereMesh;
		/// <summary>
		///   <para>Distance near which the camera can't get (in Unity units).</para>
		/// </summary>
		public float minDistance = 10f;
		/// <summary>
		/// Kept private so every write through maxDistance is clamped; a value set directly in the
		/// inspector below minDistance is not clamped here.
		/// </summary>
		[SerializeField]
		protected float _maxDistance = 100f;
		/// <summary>
		///   <para>The minimum vertical angle of the camera.</para>
		/// </summary>
		public float yMin = -90f;
		/// <summary>
		///   <para>The maximum vertical angle of the camera.</para>
		/// </summary>
		public float yMax = 90f;
		/// <summary>
		///   <para>Position of the center of the orbit point, in local space.</para>
		/// </summary>
		public Vector3 relativeOrbitPosition;
		/// <summary>
		///   <para>Should the camera be allowed to orbit in relation to this point?</para>
		/// </summary>
		public bool canBeClickedOn = true;
		/// <summary>
		///   <para>Cursor texture to display when the mouse is over this object.\r\nNote that it has to have "Read/Write enabled" option checked, in Import Settings.</para>
		/// </summary>
		public Texture2D cursorTexture;
		/// <summary>
		///   <para>Distance from which the camera won't be able to get (in Unity units).</para>
		/// </summary>
		public float maxDistance
		{
			get
			{
				return this._maxDistance;
			}
			set
			{
				// Raising the value to minDistance keeps the range non-empty, e.g. minDistance 10
				// and value 4 store 10.
				this._maxDistance = Mathf.Max(this.minDistance, value);
			}
		}
		/// <summary>
		///   <para>World space position of the orbit point.</para>
		/// </summary>
		public Vector3 absoluteOrbitPosition
		{
			get
			{
				// Follows the object as it moves, rotates or scales, because relativeOrbitPosition
				// is stored in local space.
				return base.transform.TransformPoint(this.relativeOrbitPosition);
			}
		}
		/// <summary>
		///   <para>Sets given point as the current orbit centre.</para>
		/// </summary>
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (!this.canBeClickedOn)
			{
				return;
			}
			if (JalvirelInertiaCam.Instance == null)
			{
				return;
			}
			// Setting the same point again starts no transition, since the camera setter ignores
			// an unchanged point unless it is a surface.
			JalvirelInertiaCam.Instance.OrbitPoint = this;
			// Resets the hover cursor, because after this point becomes the orbit point
			// OnPointerExit no longer resets it.
			Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
		}
		/// <summary>
		///   <para>Shows the hover cursor icon if it's set up.</para>
		/// </summary>
		public virtual void OnPointerEnter(PointerEventData eventData)
		{
			if (!this.canBeClickedOn)
			{
				return;
			}
			if (JalvirelInertiaCam.Instance == null)
			{
				return;
			}
			// No hover cursor over the point already being orbited, since clicking it again would
			// not move the camera.
			if (JalvirelInertiaCam.Instance.OrbitPoint != this && this.cursorTexture != null)
			{
				Cursor.SetCursor(this.cursorTexture, Vector2.one * 0.5f, CursorMode.Auto);
			}
		}
		/// <summary>
		///   <para>Hides the hover cursor icon.</para>
		/// </summary>
		public virtual void OnPointerExit(PointerEventData eventData)
		{
			if (!this.canBeClickedOn)
			{
				return;
			}
			if (JalvirelInertiaCam.Instance == null)
			{
				return;
			}
			// Mirrors the enter check so the cursor is only reset when this object could have
			// changed it.
			if (JalvirelInertiaCam.Instance.OrbitPoint != this)
			{
				Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
			}
		}
	}
}
