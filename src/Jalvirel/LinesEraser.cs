/*
 * Erases markup lines that this trigger collider touches. If the eraser is on, a line tagged
 * "MarkupLine" is destroyed as soon as it is entered. If the eraser is off, the line is remembered
 * and destroyed when SetOn is called. Destruction goes through one reused destroy action, which
 * Start sets to the Destroy type.
 */
using UnityEngine;

namespace Jalvirel
{
	namespace VR
	{ 
		namespace Tools
		{
			public class LinesEraser : MonoBehaviour
			{
				private bool eraserOn = false;
				private GameObject toDestroy;

				private JalvirelAction.CreateOrDestroy destroyAction = new JalvirelAction.CreateOrDestroy();

				void Start()
				{
					destroyAction.Type = JalvirelAction.CreateOrDestroy.CreateOrDestroyType.Destroy;
				}

				void OnTriggerEnter(Collider col)
				{
					if (col.gameObject.tag == "MarkupLine")
					{
						if (eraserOn == true)
						{
							DestroyLine(col.gameObject);
							toDestroy = null;
						}
						else
						{
							toDestroy = col.gameObject;
						}
					}
				}

				void OnTriggerExit(Collider col)
				{
					// Leaving any collider clears the remembered line, even a collider that is not
					// a markup line.
					toDestroy = null;
				}

				public void SetOn()
				{
					eraserOn = true;
					if (toDestroy != null)
					{
						DestroyLine(toDestroy);
						toDestroy = null;
					}
				}

				public void SetOff()
				{
					eraserOn = false;
				}

				private void DestroyLine(GameObject toDestroy)
				{
					// Each call replaces the action's collection with just this one object, then
					// runs the shared destroy action.
					destroyAction.ToDestroyCollection = new GameObjectCollection { SingleObject = toDestroy };
					destroyAction.PerformAction();
				}
			}
		}
	}
}
