/*
 * Serializable record that pairs a display name with a config object and a button; setting name
 * also writes the new text onto the button's label.
 */
using UnityEngine;

namespace Jalvirel.VR.Tools
{
	[System.Serializable]
	public class ConfigSettings
	{
		[SerializeField]
		string _name;
		public GameObject config;
		public Jalvirel.JalvirelUIButton button;

		public ConfigSettings(string name, GameObject config)
		{
			_name = name;
			this.config = config;
		}

		public string name
		{
			get{ return _name; }
			set{
					_name = value;
					button.ButtonText = _name;
				}
		}
	}
}
