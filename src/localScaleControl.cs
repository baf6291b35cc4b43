using UnityEngine;

public class LocalScaleControl : MonoBehaviour
{
	public GameObject controlObject;
	public float multiplier = 1;
    // Update is called once per frame
    void Update()
    {
        // Copied every frame; e.g. scale (2,2,1) with multiplier 0.5 gives (1,1,0.5).
        transform.localScale = controlObject.transform.localScale * multiplier;
    }
}
