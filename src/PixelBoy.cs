using UnityEngine;

[ExecuteInEditMode, AddComponentMenu("Image Effects/PixelBoy")]
public class PixelBoy : MonoBehaviour
{
	/// <summary>
	/// Width of the low-res buffer. Height follows the camera aspect, e.g. 720 wide at 1920x1080
	/// gives 405.
	/// </summary>
	public int w = 720;
	private int h;
	//We calculate the resize value using the aspect ratio (cam height / cam width)
	public Camera cam;
	
	protected void Start()
	{
		cam = GetComponent<Camera>();
		// Disables itself where image effects aren't supported, so OnRenderImage is never called.
		if (!SystemInfo.supportsImageEffects)
		{
			enabled = false;
			return;
		}
	}

	void Update()
	{
		var aspectRatio = (float)cam.pixelHeight / (float)cam.pixelWidth;
		// Recomputed every frame, so window resizes keep the pixels square.
		h = Mathf.RoundToInt(w * aspectRatio);
	}

	/// <summary>
	/// Called on end of rendering to resize the rendered image.
	/// </summary>
	void OnRenderImage(RenderTexture source, RenderTexture destination)
	{
		//Sets the filter mode
		source.filterMode = UnityEngine.FilterMode.Point;
		RenderTexture buffer = RenderTexture.GetTemporary(w, h, -1);
		//Sets the filter mode
		buffer.filterMode = UnityEngine.FilterMode.Point;

		//Copy source to the smaller texture.
		Graphics.Blit(source, buffer);
		//Copy the smaller texture to the destination, which pixelates it.
		Graphics.Blit(buffer, destination);

		//Release the buffer memory
		RenderTexture.ReleaseTemporary(buffer);
	}
}
