using UnityEngine;

public class Torch : MonoBehaviour
{
    public Gradient[] grad;
    /// <summary>
    /// setLight is one-based: a value of 3 picks grad[2], and 0 leaves the choice random.
    /// </summary>
    public int setLight; //Set which light, if not 0

    // Start is called before the first frame update
    void Start()
    {
        var col = GetComponent<ParticleSystem>().colorOverLifetime;
        col.enabled = true;

        int rand = Random.Range(0, grad.Length);
        if (setLight != 0)
        {
            rand = setLight - 1;
        }
        col.color = grad[rand];
        // The light takes the first colour key of the chosen gradient.
        GetComponentInChildren<Light>().color = grad[rand].colorKeys[0].color;
    }
}
