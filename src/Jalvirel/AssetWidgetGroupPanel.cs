/*
 * Panel that holds the Assets group given to Setup and exposes it read-only.
 */
using Jalvirel;
using UnityEngine;
using UnityEngine.UI;

namespace Jalvirel {
	public class AssetWidgetGroupPanel : MonoBehaviour {
		public GameObject ButtonsRoot;

		private Jalvirel.Assets.Group _Group;
		public Jalvirel.Assets.Group Group {
			get { return _Group; }
		}

		public void Setup(Jalvirel.Assets.Group group) {
			_Group = group;
		}
	}
}
