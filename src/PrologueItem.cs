/*
 * Hides this object at Start unless the game is in prologue mode.
 */
using UnityEngine;

public class PrologueItem : MonoBehaviour
{
    void Start()
    {
        if (!GameManager.instance.isPrologue)
        {
            gameObject.SetActive(false);
        }
    }
}
