/*
 * Keeps a projectile's colliders off for delay seconds and then turns them on once; OnEnable
 * resets the timer, so a reused object waits again each time it is enabled.
 */
using UnityEngine;

public class ProjectileDelayEnabler : MonoBehaviour
{
    public GameObject colliders;
    public float delay = 0.2f;

    float timer = 0;

    private void Awake()
    {
        colliders.SetActive(false);
    }

    void Update()
    {
        if(timer < delay)
        {
            timer += Time.deltaTime;

            // With a delay of 0.2 at 60 fps, this happens on about the twelfth frame.
            if(timer >= delay)
            {
                colliders.SetActive(true);
            }
        }
    }

    private void OnEnable()
    {
        timer = 0;
        colliders.SetActive(false);
    }

    private void OnDisable()
    {
        colliders.SetActive(false);
    }
}
