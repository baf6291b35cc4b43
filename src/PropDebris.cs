/*
 * Fades out a piece of prop debris after a player-set delay, then hands it to the callback given
 * through Init. OnEnable resets the color and restarts the countdown each time the object is
 * enabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PropDebris : MonoBehaviour
{
    public Rigidbody2D body2D;
    public SpriteRenderer spriteRenderer;

    System.Action<PropDebris> _killAction;

    public void Init(System.Action<PropDebris> killAction)
    {
        this._killAction = killAction;
    }

    void OnEnable()
    {
        spriteRenderer.color = Color.white;
        StartCoroutine(Vanish());
    }

    IEnumerator Vanish()
    {
        float vanishTime = 10;
        if (PlayerPrefs.HasKey("PropDebrisVanishTime"))
        {
            vanishTime = PlayerPrefs.GetInt("PropDebrisVanishTime");
        }

        // No stored value, or a value of 10 or more, keeps the debris forever. For example, 3
        // waits three seconds, fades for one second and then calls back.
        if(vanishTime < 10)
        {
            yield return new WaitForSeconds(vanishTime);

            vanishTime = 1;
            while (vanishTime > 0)
            {
                spriteRenderer.color = Color32.Lerp(spriteRenderer.color, spriteRenderer.color * new Vector4(1, 1, 1, 0), 1 * Time.deltaTime);

                vanishTime -= Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            // The Lerp only approaches zero alpha, so full transparency is forced here before the
            // callback.
            spriteRenderer.color = new Color32(0, 0, 0, 0);
            _killAction?.Invoke(this);
        }
    }
}
