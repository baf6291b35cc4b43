using UnityEngine;

public class AnimateWhenActive : MonoBehaviour
{
    public SpriteRenderer spriteRenderer;
    private float changeValue = 1;

    // Start is called before the first frame update
    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {
        // PingPong over 1 sweeps alpha 0 to 1 and back; at twice the frame time that is a two
        // second cycle.
        spriteRenderer.color = new Color(1, 1, 1, Mathf.PingPong(changeValue, 1));
        changeValue += Time.deltaTime * 2;
    }

    private void OnEnable()
    {
        // Restarts each showing fully transparent.
        changeValue = 0;
    }
}
