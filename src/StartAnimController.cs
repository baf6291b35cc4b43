/*
 * Copies the inspector-set actionNum into the Animator's ActionNum integer once at startup.
 */
using UnityEngine;

public class StartAnimController : MonoBehaviour
{
    public int actionNum;

    void Start()
    {
        GetComponent<Animator>().SetInteger("ActionNum", actionNum);
    }
}
