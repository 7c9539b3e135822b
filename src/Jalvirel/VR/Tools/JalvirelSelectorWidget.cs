/*
 * A creator tool that turns pointer presses from the input manager into selection events. A press
 * on an object whose layer is in SelectableLayers selects the nearest ShapableAsset among it and
 * its parents, or else the object itself if it has a ShapableObject. A press on nothing raises the
 * unselect event.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace Jalvirel.VR.Tools
{
	public class JalvirelSelectorWidget : JalvirelCreatorTool, IImerseCreatorToolUI
	{
		public LayerMask SelectableLayers;
		public RectTransform[] mainMenuUIPanels = new RectTransform[1];
		/// <summary>
		/// Events start with an empty handler so they can be raised without a null check.
		/// </summary>
		public override event ObjectSelectedEventHandler OnObjectSelected = (GameObject a) => {};
		public override event ObjectUnSelectedEventHandler OnObjectUnSelected = (GameObject a) => {};

		void Start()
		{
			JalvirelInputManager.Instance.RegisterForInputEvent<IPointerDownHandler>(OnPointerDown);
		}


		public RectTransform[] GetPanels()
		{
			return mainMenuUIPanels;
		}

		void OnPointerDown(JalvirelEventData eventData)
		{
			var obj = eventData.pointerPress;
			if(obj!=null){
				//check if it belongs to the layer
				var isSelected = Utils.ContainsLayer(SelectableLayers, obj.layer);
				if(isSelected){
					var shapable = obj.GetComponentInParent<ShapableAsset>();
					if(shapable!=null){
						OnObjectSelected(shapable.gameObject);
					}
					else if(obj.GetComponent<ShapableObject>()!=null){
						OnObjectSelected(obj);
					}
				}
			}else{
				// obj is null on this branch, so listeners receive null.
				OnObjectUnSelected(obj);
			}
		}

		public override void Equip()
		{
			ToolEquipped = true;
		}

		public override void UnEquip()
		{
			ToolEquipped = false;
		}

	}

}
