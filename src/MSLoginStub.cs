/*
 * Component that only holds a reference to a scene controller stub.
 */
using UnityEngine;

public class MSLoginStub : MonoBehaviour
{
	public MSSceneControllerStub sceneControllerStub;
}
