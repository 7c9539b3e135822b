using UnityEngine;
using UnityEngine.EventSystems;
namespace Jalvirel
{
	/// <summary>
	///   <para>A surface that you can click on to redirect the camera to a new orbit by clicking on it.</para>
	/// </summary>
	[RequireComponent(typeof(Collider))]
	public class JalvirelCameraOrbitSurface : JalvirelCameraOrbitPoint, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
	{
		/// <summary>
		/// Where the orbit centre was before the last click; the camera interpolates from it when a
		/// new point on the same surface is picked.
		/// </summary>
		private Vector3 previousRelativeOrbitPosition;
		/// <summary>
		///   <para>Previous location of the object controlled by the script in world space.</para>
		/// </summary>
		public Vector3 previousAbsoluteOrbitPosition
		{
			get
			{
				return base.transform.TransformPoint(this.previousRelativeOrbitPosition);
			}
		}
		/// <summary>
		///   <para>See: https://docs.unity3d.com/ScriptReference/EventSystems.IPointerClickHandler.OnPointerClick.html.</para>
		/// </summary>
		public override void OnPointerClick(PointerEventData eventData)
		{
			if (JalvirelInertiaCam.Instance == null)
			{
				return;
			}
			// Presses that moved more than 5 pixels count as orbit drags, not clicks, so dragging
			// across a surface does not retarget the camera.
			if (eventData.dragging || (Vector3.Distance(eventData.pressPosition, eventData.position)) > 5)
			{
				return;
			}
			Vector3 ptInWorld = eventData.pointerCurrentRaycast.worldPosition;
			Vector3 ptInLocalSpace = base.transform.InverseTransformPoint(ptInWorld);
			// A click on the current centre changes nothing, so it neither overwrites the previous
			// position nor restarts the transition.
			if (ptInLocalSpace != this.relativeOrbitPosition)
			{
				this.previousRelativeOrbitPosition = this.relativeOrbitPosition;
				this.relativeOrbitPosition = ptInLocalSpace;
				// Runs even though the orbit point may be unchanged, because the camera setter
				// always starts a transition for surfaces.
				JalvirelInertiaCam.Instance.OrbitPoint = this;
			}
		}
		/// <summary>
		///   <para>Shows the hover cursor icon if it's set up.</para>
		/// </summary>
		public override void OnPointerEnter(PointerEventData eventData)
		{
			if (JalvirelInertiaCam.Instance == null)
			{
				return;
			}
			// Unlike the base class, this shows the cursor even while this surface is being
			// orbited, since any other spot on it can still be picked.
			Cursor.SetCursor(this.cursorTexture, Vector2.one * 0.5f, CursorMode.Auto);
		}
		/// <summary>
		///   <para>Hides the hover cursor icon.</para>
		/// </summary>
		public override void OnPointerExit(PointerEventData eventData)
		{
			if (JalvirelInertiaCam.Instance == null)
			{
				return;
			}
			Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
		}
	}
}
