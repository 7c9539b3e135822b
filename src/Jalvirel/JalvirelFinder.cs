using System.Linq.Expressions;
using UnityEngine;
using UnityEngine.Rendering;

namespace Jalvirel
{
	// Generic monobehavior to find unique dynamic objects in the scene
	public class JalvirelFinder : MonoBehaviour
	{
	}
}
