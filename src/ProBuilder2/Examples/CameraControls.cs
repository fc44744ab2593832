/*
 * Drives a camera rig in LateUpdate, so it moves after the frame's Update calls. The root
 * transform pans and turns, and its first child is moved along its forward axis to zoom. Each
 * frame runs in order: optional edge scrolling, which can instead snap to
 * GameManager.Main.currentCameraTarget and stop there; yaw while the right mouse button is held;
 * pan on the Horizontal and Vertical axes; wheel zoom; recentring on the map bounds while Space is
 * held; and finally pinning the height.
 */
using UnityEngine;

namespace ProBuilder2.Examples
{
	public class CameraControls : MonoBehaviour
	{
		/// <summary>
		/// 鼠标移出屏幕时是否卷动画面
		/// </summary>
		[Tooltip("鼠标移出屏幕时是否卷动画面")]
		public bool canOutScreenScroll = false;

		const string INPUT_MOUSE_SCROLLWHEEL = "Mouse ScrollWheel";
		const string INPUT_MOUSE_X = "Mouse X";
		const string INPUT_MOUSE_Y = "Mouse Y";
		const float MIN_CAM_DISTANCE = 10f;
		const float MAX_CAM_DISTANCE = 40f;
		const float xMoveSpeed = 50f;
		const float yMoveSpeed  = 50f;

		const float xMoveSpeed1 = 20f;
		const float yMoveSpeed1  = 20f;

		const float xMoveSpeed2 = 10f;
		const float yMoveSpeed2  = 10f;

		/// <summary>
		/// 是否允许拖拽
		/// </summary>
		public bool canPan = true;

		[Range(2f, 15f)]
		public float orbitSpeed = 6f;

		[Range(2f, 15f)]
		public float zoomSpeed = 8f;

		public float idleRotation = 1f;
		[Range(1f, 20f)]
		public float zoomMin = 4f;
		[Range(1f, 20f)]
		public float zoomMax = 10f;
		private float distance;
		Vector2 dir = new Vector2(0.8f, 0.2f);

		[Range(2f, 15f)]
		public float rotateSpeed = 10f;

		public Vector3 LeftTop;
		public Vector3 RightTop;
		public Vector3 LeftBottom;
		public Vector3 RightBottom;
        public Vector3 center;

		void Start ()
		{
			// Measured from the world origin once, at start.
			distance = Vector3.Distance(transform.position, Vector3.zero);
		}

		void LateUpdate ()
		{
			//鼠标移出屏幕时的卷动
			if(canOutScreenScroll)
			{
				float border = 0.05f;
				float screenWidth = Screen.width;
				float screenHeight = Screen.height;

				float mouse_X = Input.mousePosition.x;
				float mouse_Y = Input.mousePosition.y;

				// Edge scrolling only fires while the cursor is outside the screen rectangle. It
				// moves 10 units per second along the rig's own axes, and because of the else-if
				// chain only one direction applies per frame.
				if(mouse_X < 0f)
				{
					transform.Translate (Vector3.right
					                    * xMoveSpeed2
					                    * Time.deltaTime
					                    * -1f, Space.Self);
				}
				else if(mouse_X > screenWidth)
				{
					transform.Translate (Vector3.right
					                    * xMoveSpeed2 
					                    * Time.deltaTime 
					                    * 1f, Space.Self);
				}
				else if(mouse_Y < 0f)
				{
					transform.Translate (Vector3.forward 
					                    * yMoveSpeed2
					                    * Time.deltaTime
					                    * -1f, Space.Self);
				}
				else if(mouse_Y > screenHeight)
				{
					transform.Translate (Vector3.forward 
					                    * yMoveSpeed2 
					                    * Time.deltaTime 
					                    * 1f, Space.Self);
				}

				// With a target set, its position overrides the edge scroll, and the return skips
				// every later step, height pinning included. This check only runs when
				// canOutScreenScroll is on.
				if(GameManager.Main.currentCameraTarget != null)
				{
					transform.position = GameManager.Main.currentCameraTarget.transform.position;
					return;
				}
			}

			if (Input.GetMouseButton (1))
			{
				Vector3 angles = transform.eulerAngles;
				// The yaw grows by mouse X movement times rotateSpeed: an axis value of 0.5 with
				// rotateSpeed 10 turns the rig 5°.
				angles.y += Input.GetAxis (INPUT_MOUSE_X) * rotateSpeed;
				transform.eulerAngles = angles;
			}

			if(Input.GetAxis ("Horizontal") != 0f ||
			   Input.GetAxis ("Vertical") != 0f)
			{
				if(canPan)
				{
					Vector3 originalPos = this.transform.position;
				
					// The pan runs at 20 units per second scaled by the axis value, in the rig's
					// local frame, so it follows the current yaw.
					transform.Translate (Vector3.right
					                     * xMoveSpeed1
					                     * Time.deltaTime
					                     * Input.GetAxis ("Horizontal"), Space.Self);
					transform.Translate (Vector3.forward 
					                     * yMoveSpeed1 
					                     * Time.deltaTime 
					                     * Input.GetAxis ("Vertical"), Space.Self);
				}
			}

			if (Input.GetAxis (INPUT_MOUSE_SCROLLWHEEL) != 0f)
			{
				float scroll = Input.GetAxis (INPUT_MOUSE_SCROLLWHEEL);
				// The zoom step is zoomSpeed × deltaTime × scroll × 100: a scroll of 0.1 with
				// zoomSpeed 8 moves the child 80 × deltaTime.
				transform.GetChild (0).Translate (Vector3.forward * zoomSpeed
				                                  * Time.deltaTime * scroll * 100f);
			}

			if (Input.GetKey(KeyCode.Space)) {
				// Holding Space keeps the rig at the centre of the graph bounds every frame.
				transform.position = GameManager.Map.Graph.Bounds.center;;
			}

			// A cameraHeight of 0 means no override; any other value pins the rig's y each frame,
			// so a value of 15 sets y back to 15 after any pan.
			if (GameManager.Main.cameraHeight!=0)
			{
				var pos = transform.position;
				pos.y = GameManager.Main.cameraHeight;
				transform.position = pos;
			}
		}

		/// <summary>
		/// Turning off canPan stops only the axis pan; edge scrolling, rotation and zoom keep
		/// working.
		/// </summary>
		public void SetCanPan(bool state)
		{
			canPan = state;
		} 
	}
}
