/*
 * Defines the abstract base for a single physical control bound to a virtual button. Each subclass
 * reads its device in Update, sets State and returns it. Setup records the owning button's name,
 * and Serialize and Deserialize round-trip an input through JsonFx. The same file holds the event
 * payloads for VR controllers, which track the previous and current drag position and rotation so
 * that per-frame deltas can be computed.
 */
using System;
using JetBrains.Annotations;
using JsonFx.Json;

namespace Jalvirel.VR
{
	public abstract class UserInput : IEquatable<UserInput>
	{
		public enum Controller
		{
			Left = 1,
			Right = 2
		}

		/// <summary>
		/// JsonMember makes this protected field part of the JSON even though it is not public.
		/// </summary>
		[JsonMember]
		protected string parentButtonName;

		/// <summary>
		/// The live state is excluded from the JSON, so a deserialized input starts with the
		/// default state of None.
		/// </summary>
		[JsonIgnore]
		public VirtualButton.ButtonState State;

		/// <summary>
		/// How far an analog input has to travel (0 -> 1) to count as touched / pressed
		/// </summary>
		protected const float fractionToBeConsideredTouch = 0.2f;
		/// <summary>
		/// An analog value above 0.2 counts as touched and above 0.9 as pressed; a trigger at 0.5
		/// is therefore touched but not pressed.
		/// </summary>
		protected const float fractionToBeConsideredPress = 0.9f;

		public abstract VirtualButton.ButtonState? Update();

		public abstract bool Equals(UserInput other);

		public virtual void Setup(VirtualButton partOfButton)
		{
			parentButtonName = partOfButton.Name;
		}

		public virtual string Serialize()
		{
			return JsonWriter.Serialize(this);
		}

		public virtual void Deserialize(string serializedJson)
		{
			if (serializedJson != null)
			{
				var reader = new JsonReader(serializedJson);
				// PopulateObject fills the fields of this existing instance, which the caller has
				// already created with the right subclass.
				reader.PopulateObject<UserInput>(this);
			}
			else
			{
				UnityEngine.Debug.LogWarning("Couldn't deserialize button");
			}
		}
	}

	public class JalvirelCustomVREventData
	{
		
	}
	
	public class JalvirelVRControllerEventData : JalvirelCustomVREventData
	{
		public JalvirelVRControllerData Controller { get; protected set; }
		public enum Hand
		{
			Left = 1,
			Right = 2
		}

		public Hand hand;

		public UnityEngine.Vector3 PreviousDragPosition3D;
		public UnityEngine.Vector3 DragPosition3D;

		public UnityEngine.Quaternion PreviousDragRotation;
		public UnityEngine.Quaternion DragRotation;

		public JalvirelVRControllerEventData(JalvirelVRControllerData Controller)
		{
			this.Controller = Controller;
		}

		/// <summary>
		/// Sets previous and current to the same start values, so both DragDelta3D and
		/// DragDeltaRotation describe no movement until the next update.
		/// </summary>
		public void ResetDrag(UnityEngine.Vector3 startDragPosition = default(UnityEngine.Vector3), UnityEngine.Quaternion startDragRotation = default(UnityEngine.Quaternion))
		{
			PreviousDragPosition3D = startDragPosition;
			DragPosition3D = startDragPosition;
			PreviousDragRotation = startDragRotation;
			DragRotation = startDragRotation;

		}

		public UnityEngine.Vector3 DragDelta3D { get { return DragPosition3D - PreviousDragPosition3D; } }


		/// <summary>
		/// Delta times the previous rotation equals the current one, so applying this delta to
		/// PreviousDragRotation gives DragRotation.
		/// </summary>
		public UnityEngine.Quaternion DragDeltaRotation { get { return DragRotation * UnityEngine.Quaternion.Inverse(PreviousDragRotation); } }
	}
}
