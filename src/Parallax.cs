/*
 * Moves and scales an element so it follows the camera by an amount set by its z depth. Start
 * records the base position, scale and camera reference and applies the effect once.
 * HandleParallax repeats it with the current zoom ratio from realInitPos, which ResetInitPos can
 * move.
 */
using UnityEngine;

public class Parallax : MonoBehaviour {

	[HideInInspector] public Vector3 initPos;
	[HideInInspector] public Vector3 initScale;
	[HideInInspector] public Vector3 initCameraPos;

	private const float parallaxOffset = 60f;

	private float inverseParallaxOffset;

	//Parallax placé de son centre par rapport a la camera
	public bool centerElementX = false;
	public bool centerElementY = false;
	
	
	public bool localPosition = false;
	
	[HideInInspector] public Vector3 realInitPos;

	public bool checkIsOnScreen = false;
	private SpriteRenderer[] renderers;
	
	
	// Use this for initialization
	void Start () {

		// Start must run before HandleParallax: until then this is zero, so ratio is 1 at any
		// depth.
		inverseParallaxOffset = 1f/parallaxOffset;
		
		if(localPosition){
			initPos = transform.localPosition;
		} else {
			initPos = transform.position;
		}

		realInitPos = initPos;
		initScale = transform.localScale;

		initCameraPos = (CameraController.GetCamera()!=null) ? CameraController.GetCamera().GetComponent<CameraController>().initPos : new Vector3();
		
		// Using the element's own coordinate as the camera reference keeps it at its start
		// whenever the camera is level with it.
		if(centerElementX){
			initCameraPos = new Vector3(initPos.x, initCameraPos.y, initCameraPos.z);
		}
		if(centerElementY){
			initCameraPos = new Vector3(initCameraPos.x, initPos.y, initCameraPos.z);
		}

		// Depth factor: z=0 gives 0, z=30 gives 0.5, and z of 60 or more gives 1.
		float ratio = 1-Mathf.Max(0f,(parallaxOffset-initPos.z)*inverseParallaxOffset);
		float sizeRatio = (CameraController.GetCamera() != null) ? CameraController.GetCamera().orthographicSize/TerrainManager.instance.referenceSize : 1f;
		// Blends zoom with depth: sizeRatio 2 and ratio 0.5 give 1.5, while ratio 0 always gives
		// 1.
		float realRatio = (-1f+sizeRatio) * ratio + 1f;
		Vector3 scale = initScale;
		scale.x = scale.x * realRatio;
		scale.y = scale.y * realRatio;
		scale.z = scale.z * realRatio;
		initScale = scale;
		
		Vector3 newPos = initPos;
		if(CameraController.GetCamera()!=null){
			 // With realRatio 1 this becomes initPos.x + ratio*(camera.x - initCameraPos.x), so
			 // ratio 1 moves with the camera and 0 stays put.
			 newPos.x = initPos.x*realRatio + CameraController.GetCamera().transform.position.x * (1 - realRatio + realRatio * ratio) - initCameraPos.x*realRatio*ratio;
			 newPos.y = initPos.y*realRatio + CameraController.GetCamera().transform.position.y * (1 - realRatio + realRatio * ratio) - initCameraPos.y*realRatio*ratio;
		}
		
		if(localPosition){
			transform.localPosition = newPos;
		} else {
			transform.position = newPos;
		}

		if(checkIsOnScreen){
			renderers = GetComponentsInChildren<SpriteRenderer>();
		}
	}
	
	public void ResetInitPos(Vector3 pos)
	{
		realInitPos = pos;
	}

	public bool CheckIsOnScreen()
	{
		// An empty array gives false, so with checkIsOnScreen set, an element without
		// SpriteRenderers never updates.
		if (renderers != null) {
			for (int i = 0; i < renderers.Length; i++) {
				if(renderers[i].isVisible){
					return true;
				}
			}
		}

		return false;
	}
	
	public void HandleParallax(float sizeRatio){

		if (CameraController.GetCamera () != null) {
			if(localPosition){
				// The base is made world-space by adding the parent's position, since the result
				// is written to the world position.
				initPos = realInitPos + transform.parent.position;
			} else {
				initPos = realInitPos;
			}


			if((checkIsOnScreen && CheckIsOnScreen())|| !checkIsOnScreen){

				float ratio = 1-Mathf.Max(0f,(parallaxOffset-initPos.z)*inverseParallaxOffset);
				float realRatio = (-1f+sizeRatio) * ratio + 1f;
				
				Vector3 scale = initScale * realRatio;
				transform.localScale = scale;

				Vector3 newPos = initPos;
				float tmp = realRatio * ratio;
				newPos.x = initPos.x*realRatio + CameraController.GetCamera().transform.position.x * (1 - realRatio + tmp) - initCameraPos.x*tmp;
				newPos.y = initPos.y*realRatio + CameraController.GetCamera().transform.position.y * (1 - realRatio + tmp) - initCameraPos.y*tmp;

				transform.position = newPos;
			} else if (checkIsOnScreen) {
			}

		}
	}
	
}
