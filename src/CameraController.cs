/*
 * Drives a camera rig from input in each LateUpdate. It follows a chosen target, or else it pans
 * by screen edge and WASD, yaws with the right mouse button and zooms a child transform with the
 * wheel. GameManager state gates it: canInput stops everything, currentCameraTarget overrides
 * movement, and a nonzero cameraHeight pins the rig's height after all moves. Moves use unscaled
 * time, so Time.timeScale does not affect them.
 */
using System.Linq.Expressions;
using Assets.Script;
using UnityEngine;

public class CameraController : MonoBehaviour
{
	private const string INPUT_MOUSE_SCROLLWHEEL = "Mouse ScrollWheel";
	private const string INPUT_MOUSE_X = "Mouse X";
	private const string INPUT_MOUSE_Y = "Mouse Y";

	private const float MIN_CAM_DISTANCE = 10f;
	private const float MAX_CAM_DISTANCE = 40f;

	private const float xMoveSpeed = 50f;
	private const float yMoveSpeed = 50f;

	private const float xMoveSpeed1 = 20f;
	private const float yMoveSpeed1 = 20f;

	private const float xMoveSpeed2 = 10f;
	private const float yMoveSpeed2 = 10f;


	private float distance;

	public bool canPan = true;

	[Range(2, 15)]
	public float orbitSpeed = 6f;
	[Range(2, 15)]
	public float zoomSpeed = 8f;
	public float idleRotation = 1f;
	[Range(1, 20)]
	public float zoomMin = 4f;
	[Range(1, 20)]
	public float zoomMax = 10f;
	[Tooltip("鼠标移出屏幕时是否卷动画面")]
	public bool canOutScreenScroll = false;

	Vector2 dir = new Vector2(0.8f, 0.2f);

	[Range(2, 15)]
	public float rotateSpeed = 10f;

	public Vector3 LeftTop,RightTop,LeftBottom,RightBottom,center;

	// Use this for initialization
	void Start ()
	{
		distance = Vector3.Distance(transform.position, Vector3.zero);
		transform.position = GameManager.Map.Graph.Bounds.center;
	}

	// Update is called once per frame
	void LateUpdate()
	{
		if(!GameManager.Main.canInput)
		{
			return;
		}

		// Following a target returns early, so panning, rotation, zoom, the C reset and the height
		// pin are all skipped that frame.
		if (GameManager.Main.currentCameraTarget != null)
		{
			transform.position = GameManager.Main.currentCameraTarget.transform.position;
			return;
		}
		if (canOutScreenScroll)
		{
			//鼠标边缘移动逻辑
			if (!Application.isEditor || !GameManager.Main.Pause)
			{
				var border = 0.05f;//规定了边缘的宽度 相对于屏幕宽高的比值
				var screenWidth = Screen.width;
				var screenHeight = Screen.height;

				var mouseX = Input.mousePosition.x;
				var mouseY = Input.mousePosition.y;


				// Edge scrolling starts only once the mouse is outside the screen, and the else-if
				// chain moves toward one side per frame, checking left, right, bottom and top in
				// that order.
				if (mouseX < 0)
				{
					transform.Translate(Vector3.right * xMoveSpeed2 * Time.unscaledDeltaTime * -1, Space.Self);
				}
				else if (mouseX > screenWidth)
				{
					transform.Translate(Vector3.right * xMoveSpeed2 * Time.unscaledDeltaTime * 1, Space.Self);
				}
				else if (mouseY < 0)
				{
					transform.Translate(Vector3.forward * yMoveSpeed2 * Time.unscaledDeltaTime * -1, Space.Self);
				}
				else if (mouseY > screenHeight)
				{
					transform.Translate(Vector3.forward * yMoveSpeed2 * Time.unscaledDeltaTime * 1, Space.Self);
				}
			}
		}

		// These axis names must exist in the Input Manager. Raw values of -1, 0 or 1 pan the rig
		// in its local frame at 20 units per second.
		if (Input.GetAxisRaw("Horizontalwasd") != 0 || Input.GetAxisRaw("Verticalwasd") != 0)
		{
			if (canPan)
			{
				var last = transform.position;
				transform.Translate(Vector3.right * xMoveSpeed1 * Time.unscaledDeltaTime * Input.GetAxisRaw("Horizontalwasd"), Space.Self);
				transform.Translate(Vector3.forward * yMoveSpeed1 * Time.unscaledDeltaTime * Input.GetAxisRaw("Verticalwasd"), Space.Self);
			}
		}

		if (!GameManager.Main.CheckHitUI())
		{
			//rotate camera
			if (Input.GetMouseButton(1))
			{
				var angle = transform.eulerAngles;
				angle.y += Input.GetAxisRaw(INPUT_MOUSE_X)*rotateSpeed;
				transform.eulerAngles = angle;
			}


			//move camera
			if (Input.GetAxisRaw(INPUT_MOUSE_SCROLLWHEEL) != 0)
			{
				var axis = Input.GetAxisRaw(INPUT_MOUSE_SCROLLWHEEL);
				var zoomChild = transform.GetChild(0);
				var cachePos = zoomChild.transform.position;
				// Zoom moves child 0 along its own forward axis. For example, axis 0.1, zoomSpeed
				// 8 and a 0.016 s frame give 8×0.016×0.1×200 = 2.56 units.
				zoomChild.Translate(Vector3.forward * zoomSpeed * Time.unscaledDeltaTime * axis * 200, Space.Self);
				// If the child's local height leaves the range 10 to 40, the step is undone by
				// restoring its cached world position, so zoom stops at the limits instead of
				// clamping.
				if (zoomChild.localPosition.y < MIN_CAM_DISTANCE || zoomChild.localPosition.y > MAX_CAM_DISTANCE) zoomChild.transform.position = cachePos;
			}
		}

		//重置相机位置
		if (Input.GetKey(KeyCode.C))
		{
			transform.position = GameManager.Map.Graph.Bounds.center;
		}
		//重置相机高度
		if (GameManager.Main.cameraHeight != 0)
		{
			var cp = transform.position;
			cp.y = GameManager.Main.cameraHeight;
			transform.position = cp;
		}
	}


	public void SetCanPan(bool state)
	{
		canPan = state;
	}
}
