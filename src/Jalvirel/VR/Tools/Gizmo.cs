/*
 * Lets a pointer grab a handle that acts on a separate Target transform. A press snapshots the
 * Target's position, scale, rotation and main texture scale, plus the handle's own position. It
 * then sets Interacting and asks a networked Target to take control. Releasing the press clears
 * the flag. Hovering swaps in HoverMaterial when one is set and restores the earlier material on
 * exit.
 */
using UnityEngine;
using UnityEngine.EventSystems;

using Jalvirel.VR.Tools;

namespace Jalvirel.VR.Tools
{
public class Gizmo : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, IDragHandler, IBeginDragHandler, IEndDragHandler, IInitializePotentialDragHandler {
	public bool Interacting;
	public float Direction = 1;
	public Transform LocalTransform;
	private Vector3 originalScale = Vector3.zero;
	public Transform Target;
	public Material TargetMaterial;
	public Vector3 InteractionPoint;
	public Vector3 TargetInteractionPoint;
	public Vector3 TargetInteractionScale;
	public Vector3 TargetMaterialInteractionScale;
	public Quaternion TargetInteractionRotation;

	public Material HoverMaterial;
	private Material baseMaterial;
	void Awake()
	{
		LocalTransform = transform;
	}
	void Update(){
		if(Interacting){
		}

	}
	public void OnPointerEnter(PointerEventData eventData){
		if(HoverMaterial!=null){
			// The material in use on enter is cached so exit can put it back.
			baseMaterial = GetComponent<Renderer>().material;
			GetComponent<Renderer>().material = HoverMaterial;
		}
	}

	public void OnPointerExit(PointerEventData eventData){
		if(HoverMaterial!=null){
			GetComponent<Renderer>().material = baseMaterial;
		}
	}
	public void OnPointerUp(PointerEventData eventData)
	{
		if(!enabled)
			return;
		Interacting = false;
	}
	public void OnPointerDown(PointerEventData eventData){

		// Disabled gizmos ignore presses, so no snapshot is taken and Interacting stays false.
		if(!enabled)
			return;
		TargetInteractionPoint = Target.position;
		TargetInteractionScale = Target.localScale;
		TargetInteractionRotation = Target.rotation;
		InteractionPoint = LocalTransform.position;
		// Target must have a Renderer, since its material is read here.
		TargetMaterialInteractionScale = Target.GetComponent<Renderer>().material.mainTextureScale;
		Interacting = true;

		var ownable = Target.GetComponent<ICNetworkedTransform>();
		// Only Targets carrying an ICNetworkedTransform are asked to take control.
		if(ownable!=null){
			ownable.TakeControl();
		}
	}
	public void OnDrag(PointerEventData eventData){

	}
	public void OnInitializePotentialDrag(PointerEventData eventData){
		return;

	}
	public void OnBeginDrag(PointerEventData eventData){
		return;

	}
	public void OnEndDrag(PointerEventData eventData){
		return;
	}
}
}
