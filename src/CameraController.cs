/*
 * Moves the camera toward the player on each physics step, with a lead in the direction of the
 * move stick, and rounds its position to a pixel grid. It eases the orthographic size toward
 * targetSize and shakes a parent object, so shake offsets don't fight the follow code. Start
 * decides from the scene name whether following runs, then applies the size mode from GameManager.
 * FixedUpdate also polls a saved preference that toggles upscaling on the pixel-perfect
 * components. ScreenShake starts a coroutine that moves the parent, and CancelScreenShake stops it
 * and allows triggering again.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.U2D;
using UnityEngine.InputSystem;

public class CameraController : MonoBehaviour
{
	public GameObject target;

	Vector3 velocity = Vector3.zero;
	Vector3 targetPosition;

	public float smoothTime;
	public bool isPlayableScene;
	public bool shakingOn = true;

	/// <summary>
	/// Grid scale used by CameraFollow; each step the position is rounded to a multiple of 0.0625 /
	/// pixels.
	/// </summary>
	public float pixels;
	/// <summary>
	/// Starts true, so upscaleRT is only written once the saved preference reads 0, and again on
	/// each later change.
	/// </summary>
	bool pixelPerfect = true;
	public float targetSize = 5.625f;

	public PixelPerfectCamera[] pixelCameras;

	public Camera mainCamera;
	public Camera inGameUICamera;
	
	/// <summary>
	/// Cleared when a shake starts and set again 0.1 s into it or at its end, so a new shake can't
	/// start during the first 0.1 s of another.
	/// </summary>
	bool canTriggerShaking = true;

	PlayerInput playerInput;

    void Start()
    {
		target = GameObject.Find("Player");

		playerInput = GameManager.instance.playerInput;

		if (!mainCamera)
		{
			mainCamera = GetComponent<Camera>();
		}

		if (SceneManager.GetActiveScene().name == "LevelSelect" || SceneManager.GetActiveScene().name == "MainMenu")
		{
			isPlayableScene = false;
		}
		else
		{
			isPlayableScene = true;
		}

		UpdateCamMode();
	}

	public void UpdateCamMode()
	{
		// Mode 0 leaves sizing to the pixel-perfect components; any other mode sets a fixed size,
		// e.g. mode 3 gives abs(9 - 3) * 0.5 + 4 = 7 and mode 9 gives 4.
		if (GameManager.instance.camSizeMode != 0)
		{
			for (int i = 0; i < pixelCameras.Length; i++)
			{
				pixelCameras[i].enabled = false;
			}

			mainCamera.orthographicSize = Mathf.Abs(9 - GameManager.instance.camSizeMode) * 0.5f + 4;

			// Keeping targetSize equal to the new size stops FixedUpdate from easing it back.
			targetSize = mainCamera.orthographicSize;

			// UI uses unity rendering, meaning that it is effected by the orthographic camera size like this
			inGameUICamera.orthographicSize = mainCamera.orthographicSize;
		}
		else
		{
			for (int i = 0; i < pixelCameras.Length; i++)
			{
				pixelCameras[i].enabled = true;
			}
		}
	}

	void FixedUpdate()
    {
		if (isPlayableScene)
		{
			CameraFollow();
		}

		if (mainCamera.orthographicSize != targetSize)
		{
			// Covers 20% of the remaining gap per fixed step; the snap below ends the approach,
			// and the UI camera is matched only at that point.
			mainCamera.orthographicSize = Mathf.Lerp(mainCamera.orthographicSize, targetSize, 0.2f);

			if (Mathf.Abs(mainCamera.orthographicSize - targetSize) < 0.001f)
			{
				mainCamera.orthographicSize = targetSize;

				if (inGameUICamera)
				{
					// UI uses unity rendering, meaning that it is effected by the orthographic camera size like this
					inGameUICamera.orthographicSize = mainCamera.orthographicSize;
				}
			}
		}

		// Read on every fixed step; the components are written only when the stored value differs
		// from the cached one.
		if (PlayerPrefs.HasKey("PixelPerfectCamera"))
		{
			bool updatedPixelPerfect = PlayerPrefs.GetInt("PixelPerfectCamera") == 1 ? true : false;

			if (pixelPerfect != updatedPixelPerfect)
			{
				pixelPerfect = updatedPixelPerfect;

				for (int i = 0; i < pixelCameras.Length; i++)
				{
					pixelCameras[i].upscaleRT = pixelPerfect;
				}
			}
		}
	}

	void CameraFollow()
	{
		if (target == null)
		{
			return;
		}

		float posX = target.transform.position.x;
		float posY = target.transform.position.y;

		if (target.CompareTag("Player"))
		{
			// The lead applies only past a 0.35 stick dead zone and while the player can move;
			// e.g. a stick pointing right with cameraLeadAmount 1 shifts the target 2 units right.
			if (playerInput.actions["Move"].ReadValue<Vector2>().magnitude > 0.35f && target.GetComponent<PlayerAttack>().canMove)
			{	
				posX += playerInput.actions["Move"].ReadValue<Vector2>().normalized.x * 2f * GameManager.instance.saveLoad.cameraLeadAmount;
				posY += playerInput.actions["Move"].ReadValue<Vector2>().normalized.y * 2f * GameManager.instance.saveLoad.cameraLeadAmount;
			}
		}
		targetPosition = new Vector3(posX, posY, -10);

		// The fraction covered per step is smoothTime * fixedDeltaTime, e.g. 5 * 0.02 = 0.1 of the
		// distance.
		transform.position = Vector3.Lerp(transform.position, targetPosition, smoothTime * Time.fixedDeltaTime);

		// Making the camera move smoothly but with integer zoom.
		// It aims to figure out with what value you can move at current zoom, while trying to achieve maximum smooth

		float zoomCoef = (0.25f / 4f) / pixels;
		posX = transform.position.x;
		posY = transform.position.y;
		// Rounds to the nearest grid multiple: with pixels 1 the grid is 0.0625, so x = 1.03
		// becomes 16.48, rounds to 16 and returns as 1.0.
		posX = posX / zoomCoef;
		posX = Mathf.Round(posX);
		posX = posX * zoomCoef;
		posY = posY / zoomCoef;
		posY = Mathf.Round(posY);
		posY = posY * zoomCoef;

		// If pixels is 0 the grid is infinite, the divide gives 0, and 0 times infinity is NaN, so
		// the lerped position is kept.
		if (!float.IsNaN(posX) && !float.IsNaN(posY))
		{
			transform.position = new Vector3(posX, posY, -10);
		}
	}

	public void ShakeToDirection(float directionX, float directionY)
	{
		if (shakingOn)
		{
			float magnitudeX = directionX * GameManager.instance.saveLoad.screenShakeAmount;
			float magnitudeY = directionY * GameManager.instance.saveLoad.screenShakeAmount;

			// Offsets the camera itself, so in playable scenes the next CameraFollow step lerps it
			// back toward the target.
			transform.position = new Vector3(transform.position.x + magnitudeX, transform.position.y + magnitudeY, -10);
		}
	}

	public void ScreenShake(float duration, float magnitude = 0.2f)
	{
		if (canTriggerShaking)
		{
			// Both values scale by the saved shake amount; at 0 the duration is 0, the loop never
			// runs and the coroutine only resets.
			float durationMod = duration * GameManager.instance.saveLoad.screenShakeAmount;
			float magnitudeMod = magnitude * GameManager.instance.saveLoad.screenShakeAmount;

			StartCoroutine(Shake(durationMod, magnitudeMod));
		}
	}

	IEnumerator Shake(float duration, float magnitude)
	{
		canTriggerShaking = false;
		// Halved because the random offsets below span -1 to 1, so the full range of movement
		// equals the given magnitude.
		magnitude = magnitude / 2f;

		float elapsed = 0.0f;

		// The shake moves the parent, which leaves this transform free for CameraFollow.
		Vector3 originalCamPos = transform.parent.position;

		while (elapsed < duration)
		{
			if (elapsed > 0.1f)
			{
				canTriggerShaking = true;
			}

			elapsed += Time.deltaTime;
			float percentComplete = elapsed / duration;
			// Full strength for the first 75% of the duration, then a linear fall to 0; e.g. at
			// 87.5% it is 1 - (3.5 - 3) = 0.5.
			float damper = 1.0f - Mathf.Clamp(4.0f * percentComplete - 3.0f, 0.0f, 1.0f);

			// Map value to [-1, 1]
			float x = Random.value * 2.0f - 1.0f;
			float y = Random.value * 2.0f - 1.0f;
			x *= magnitude * damper;
			y *= magnitude * damper;

			transform.parent.position = new Vector3(originalCamPos.x + x, originalCamPos.y + y, originalCamPos.z);

			yield return null;
		}

		canTriggerShaking = true;
		// The parent goes to the origin, not back to originalCamPos.
		transform.parent.position = Vector3.zero;
	}

	public void CancelScreenShake()
	{
		canTriggerShaking = true;
		// Stops every coroutine on this component, so the parent stays at whatever offset the
		// shake last set.
		StopAllCoroutines();
	}
}
