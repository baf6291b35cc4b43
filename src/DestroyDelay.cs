/*
 * Counts time from each enable. Once destroyTimeDelay has passed, it either deactivates the object
 * so it can be reused, or destroys it.
 */
using UnityEngine;

public class DestroyDelay : MonoBehaviour
{
    public float destroyTimeDelay;
    public bool onlyDissable;
    float timer;
    private void OnEnable()
    {
        timer = 0;
    }
    private void Update()
    {
        // The check runs before the timer grows, so a delay of 0 acts on the first frame.
        if(timer >= destroyTimeDelay)
        {
            if (onlyDissable)
            {
                gameObject.SetActive(false);
            }
            else
            {
                Destroy(gameObject);
            }
        }
        timer += Time.deltaTime;
    }
}
