using UnityEngine;

public class DemoObject : MonoBehaviour
{
    public bool hideIfDemo;
    // Start is called before the first frame update
    void Start()
    {
        // This object stays active only when hideIfDemo differs from isDemoBuild, meaning
        // demo-only objects appear in demo builds and hidden-in-demo objects appear in full
        // builds.
        if (!GameManager.instance.isDemoBuild && !hideIfDemo || hideIfDemo && GameManager.instance.isDemoBuild) {
            gameObject.SetActive(false);
        }
    }
}
