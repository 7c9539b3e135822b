/*
 * Turns mouse movement made while the left mouse button is held into yaw on a character transform
 * and pitch on a camera transform, keeping target rotations that build up across calls. Init must
 * run first: it stores both transforms and seeds the targets from their current local rotations.
 * LookRotation is then called each frame. SetCharacterRotation overwrites the yaw target and, if
 * asked, applies it at once by briefly turning smoothing off. Optional clamping keeps the pitch
 * between MinimumX and MaximumX degrees.
 */
using System;
using UnityEngine;

namespace Jalvirel {
	[Serializable]
	public class JalvirelMouseLook {
		
		public float XSensitivity = 2f;
		public float YSensitivity = 2f;
		public bool DisableMouseLook = false;
		public bool clampVerticalRotation = true;
		public float MinimumX = -90F;
		public float MaximumX = 90F;
		public bool smooth;
		public float smoothTime = 5f;
		
		
		private Quaternion m_CharacterTargetRot;
		private Quaternion m_CameraTargetRot;
		private Transform character, camera;
		
		public void Init(Transform character, Transform camera)
		{
			this.character = character;
			this.camera = camera;
			
			m_CharacterTargetRot = character.localRotation;
			m_CameraTargetRot = camera.localRotation;
		}


		public void SetCharacterRotation( Quaternion q, bool doInstantly) {
			m_CharacterTargetRot = q;
			if( doInstantly ) {
				bool oldSmooth = smooth;
				smooth = false;
				LookRotation();
				smooth = oldSmooth;
			}
		}
		
		public void LookRotation(Transform character = null, Transform camera = null)
		{
			// Transforms passed in are used for this call only, and the stored ones stay as Init
			// set them.
			character = character ?? this.character;
			camera = camera ?? this.camera;

			float xSensitivity = XSensitivity;
			float ySensitivity = YSensitivity;
			if( DisableMouseLook ) {
				xSensitivity = 0f;
				ySensitivity = 0f;
			}

			// Deltas are read only while button 0 is held; otherwise they are zero, but smoothing
			// still eases the transforms toward the targets.
			bool look = Input.GetMouseButton(0);

			float yRot = (look)? Input.GetAxis("Mouse X") * xSensitivity : 0;
			float xRot = (look)? Input.GetAxis("Mouse Y") * ySensitivity : 0;

			m_CharacterTargetRot *= Quaternion.Euler (0f, yRot, 0f);
			m_CameraTargetRot *= Quaternion.Euler (-xRot, 0f, 0f);
			
			if(clampVerticalRotation)
				m_CameraTargetRot = ClampRotationAroundXAxis (m_CameraTargetRot);

			if(smooth)
			{
				character.localRotation = Quaternion.Slerp (character.localRotation, m_CharacterTargetRot,
					smoothTime * Time.deltaTime);
				camera.localRotation = Quaternion.Slerp (camera.localRotation, m_CameraTargetRot,
					smoothTime * Time.deltaTime);
			}
			else
			{
				character.localRotation = m_CharacterTargetRot;
				camera.localRotation = m_CameraTargetRot;
			}
		}
		
		Quaternion ClampRotationAroundXAxis(Quaternion q)
		{
			// Dividing by w makes x the tangent of half the pitch; for 60 degrees x becomes
			// tan(30°) ≈ 0.577, atan and doubling give back 60, and after clamping the angle is
			// re-encoded the same way.
			q.x /= q.w;
			q.y /= q.w;
			q.z /= q.w;
			q.w = 1.0f;
			
			float angleX = 2.0f * Mathf.Rad2Deg * Mathf.Atan (q.x);
			
			angleX = Mathf.Clamp (angleX, MinimumX, MaximumX);
			
			q.x = Mathf.Tan (0.5f * Mathf.Deg2Rad * angleX);
			
			return q;
		}
	}
}
