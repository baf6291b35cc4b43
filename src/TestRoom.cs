using UnityEngine;
#if ENABLE_INPUT_SYSTEM
using UnityEngine.InputSystem;
#endif

public class TestRoom : MonoBehaviour
{
    public Animator controlsAnim;

    private void Awake()
    {
        GameManager.instance.runSettings.playerMaxHP = 6;
        GameManager.instance.runSettings.playerHealthHolder = 6;
    }
    // Start is called before the first frame update
    void Start()
    {
        controlsAnim.SetInteger("ActionNum", 1);
    }

    // Update is called once per frame
    void Update()
    {
        if (Mouse.current.middleButton.wasPressedThisFrame)
        {
            Pooler.instance.Experience(this.transform.position + Vector3.up * Random.Range(-2f, 2f) + Vector3.right * Random.Range(-2f, 2f), Random.Range(0.1f, 10f));
        }
        if (Mouse.current.rightButton.wasPressedThisFrame)
        {
            Pooler.instance.Coin(this.transform.position + Vector3.up * Random.Range(-2f, 2f) + Vector3.right * Random.Range(-2f, 2f), 1);
        }
    }
}
