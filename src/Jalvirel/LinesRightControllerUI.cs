/*
 * Shows which markup tool the right controller holds. Each SetTo method activates exactly one of
 * Draw, StraightEdge and Eraser and records the matching state. StraightLocked and
 * StraightUnlocked swap two indicator objects, showing one and hiding the other.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Jalvirel
{
	namespace VR
	{ 
		namespace Tools
		{
			public class LinesRightControllerUI : MonoBehaviour
			{
				public GameObject Draw;
				public GameObject StraightEdge;
				public GameObject StraightEdgeLocked;
				public GameObject StraightEdgeUnlocked;
				public GameObject Eraser;

				enum MarkupState
				{
					Draw = 0,
					Erase = 1,
					Straight = 2
				}

				private MarkupState markupState;

				void Update()
				{
					if (markupState == MarkupState.Straight)
					{
						// Resets the straight-edge object's world rotation every frame, so it
						// stays axis-aligned however the controller turns.
						StraightEdge.transform.rotation = Quaternion.identity;
					}
				}

				public void StraightLocked()
				{
					StraightEdgeLocked.SetActive(true);
					StraightEdgeUnlocked.SetActive(false);
				}

				public void StraightUnlocked()
				{
					StraightEdgeLocked.SetActive(false);
					StraightEdgeUnlocked.SetActive(true);
				}

				public void SetToDraw()
				{
					Draw.SetActive(true);
					StraightEdge.SetActive(false);
					Eraser.SetActive(false);
					markupState = MarkupState.Draw;
				}

				public void SetToStraightEdge()
				{
					Draw.SetActive(false);
					StraightEdge.SetActive(true);
					Eraser.SetActive(false);
					markupState = MarkupState.Straight;
				}

				public void SetToEraser()
				{
					Draw.SetActive(false);
					StraightEdge.SetActive(false);
					Eraser.SetActive(true);
					markupState = MarkupState.Erase;
				}

			}
		}
	}
}
