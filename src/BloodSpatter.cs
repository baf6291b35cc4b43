/*
 * Moves one blood sprite. Init stores a kill callback and runs Splatter, which waits spawnDelay
 * and pushes the sprite away from spawnTarget for half a second. It then lowers its sorting
 * priority by 100, and may fade it out and pass it to the callback. Start mirrors it horizontally
 * at random.
 */
using System;
using System.Collections;
using UnityEngine;

public class BloodSpatter : MonoBehaviour
{
    [SerializeField] Rigidbody2D body2D;
    [SerializeField] Animator myAnim;

    public Vector3 spawnTarget;
    public float spawnDelay;
    public SpriteRenderer spriteRenderer;

    // Action for killing this object
    private Action<BloodSpatter> _killAction;

    public void Init(Action<BloodSpatter> killAction)
    {
        _killAction = killAction;
        StartCoroutine("Splatter");
    }

    private void Start()
    {
        body2D = GetComponent<Rigidbody2D>();
        myAnim = GetComponent<Animator>();
        spriteRenderer = GetComponent<SpriteRenderer>();

        float xScale = 1;
        if (UnityEngine.Random.Range(0f, 1f) > 0.5f)
            xScale = -1;

        transform.localScale = new Vector3(xScale, 1, 1);
    }
    private IEnumerator Splatter()
    {
        yield return new WaitForSeconds(spawnDelay);
        myAnim.SetInteger("ActionNum", 1);
        Vector3 powerSplat = (transform.position - spawnTarget).normalized * 500;
        // The length-500 vector is clamped to a random speed of 0.1 to 0.8, so only the direction
        // of powerSplat matters.
        body2D.velocity = Vector3.ClampMagnitude(powerSplat, UnityEngine.Random.Range(0.1f, 0.8f));
        yield return new WaitForSeconds(0.5f);
        body2D.velocity = Vector3.zero;

        GetComponent<SortingLayerControll>().priorityNum -= 100;
        float vanishTime = 10;

        // Time before fade out starts
        if (PlayerPrefs.HasKey("BloodSplaterVanishTime"))
            vanishTime = PlayerPrefs.GetInt("BloodSplaterVanishTime");

        // The PlayerPrefs value is read as an int; at 10 or more the spatter never fades and the
        // kill callback is never invoked.
        if (vanishTime < 10f)
        {
            yield return new WaitForSeconds(vanishTime);
            vanishTime = 1f;
            // The fade lasts one second; lerping toward zero alpha by deltaTime never fully
            // reaches it, so the color is zeroed after the loop.
            while (vanishTime > 0)
            {
                spriteRenderer.color = Color32.Lerp(spriteRenderer.color, spriteRenderer.color * new Vector4(1, 1, 1, 0), 1 * Time.deltaTime);
                vanishTime -= Time.deltaTime;

                yield return null;
            }
            spriteRenderer.color = new Color32(0, 0, 0, 0);
            _killAction?.Invoke(this);
        }
    }
}
