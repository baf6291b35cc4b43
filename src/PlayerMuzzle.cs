/*
 * When pooled, the muzzle effect hands itself to the kill action set by Init instead of being
 * destroyed, so Init must be called first.
 */
using UnityEngine;

public class PlayerMuzzle : MonoBehaviour
{
    public bool isPooledObject;
    private System.Action<PlayerMuzzle> _killAction;

    public void Init(System.Action<PlayerMuzzle> killAction)
    {
        _killAction = killAction;
    }

    public void DestroyDelay()
    {
        if (isPooledObject) 
        {
            _killAction(this);
            return;
        }

        Destroy(gameObject);
    }
}
