/*
 * Moves this object to a scaled mouse position each frame and shares it with VRInputModule as the
 * cursor position. Trigger enter and exit send pointer enter and exit events and track the
 * collider under the cursor. A left click submits to that collider while one is tracked.
 */
using UnityEngine;

namespace UnityEngine.UI.Extensions
{
	[AddComponentMenu("UI/Extensions/VR Cursor")]
	public class VRCursor : MonoBehaviour 
	{
		public float xSens;				//Horizontal cursor sensitivity
		public float ySens; 				//Vertical cursor sensitivity

		private Collider currentCollider;	//Current Collider being looked at


		// Update is called once per frame
		void Update () 
		{

			//Convert Input.mousePosition to a position on the 2D plane that the cursor sits on
			Vector3 newCursorPos = new Vector3(Input.mousePosition.x * xSens, (Input.mousePosition.y * ySens)-1f, transform.position.z);

			//Set new position
			transform.position = newCursorPos;

			//Set this as the cursor position for the VRInputModule to use
			VRInputModule.cursorPosition = transform.position;

			//If the currentCollider is not null and we click then submit the click event
			if(Input.GetMouseButtonDown(0) && currentCollider)
			{
				VRInputModule.PointerSubmit(currentCollider.gameObject);
			}
		}

		private void OnTriggerEnter(Collider other)
		{
			VRInputModule.PointerEnter(other.gameObject);
			// The last collider entered becomes the click target, and any exit clears it.
			currentCollider = other;
		}

		private void OnTriggerExit(Collider other)
		{
			VRInputModule.PointerExit(other.gameObject);
			currentCollider = null;
		}

	}
}
