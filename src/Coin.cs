/*
 * A dropped coin or XP orb that drifts a short way from its spawn point, plays its spawn and idle
 * animation states, may be pulled toward the player and pays out when collected. Pooled instances
 * are set up through Init, while others start from Start. DestroyDelay returns pooled coins
 * through the stored kill action and destroys the rest. StopAllCoroutines in MagnetInum and PickUp
 * cancels the drift and the animation, so only one movement runs at a time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Coin : MonoBehaviour
{
    public Sprite[] sprites;
    public int worth = 1;
    public float xPworth = 1;
    public float startSpeed;
    [SerializeField]
    private Animator myAnim;
    public float delay;
    private bool magnetOn = false;
    public bool isPooledObject;
    public bool isXP;
    private System.Action<Coin> _killAction;
    /// <summary>
    /// Resets the flags a pooled coin kept from its last use, so a reused coin can be magnetised
    /// and picked up again.
    /// </summary>
    public void Init(System.Action<Coin> killAction)
    {
        _killAction = killAction;
        pickedUp = false;
        magnetOn = false; 
        StartCoroutine("CoinAnim");
        StartCoroutine("StartSpeed");
    }


    private void Start()
    {
        if (isPooledObject)
        {
            // Pooled coins skip this setup and rely on Init and the serialized Animator instead.
            return;
        }
        myAnim = GetComponent<Animator>();
        StartCoroutine("CoinAnim");
        StartCoroutine("StartSpeed");
    }
    IEnumerator StartSpeed()
    {
        yield return new WaitForEndOfFrame();
        float time = 1f;
        Vector3 target = new Vector3(Random.Range(2f, -2f), Random.Range(2f, -2f), 0);
        target += transform.position;
            while (time > 0f)
            {
                // Lerping by deltaTime for one second covers about two thirds of the gap to a
                // point up to 2 units away on each axis.
                transform.position = Vector3.Lerp(transform.position, target, 1 * Time.deltaTime);
                time -= Time.deltaTime;
            yield return new WaitForEndOfFrame();
            }
    }

    private IEnumerator CoinAnim()
    {
        myAnim.Play("Spawn.CoinSpawn");
        delay = Random.Range(0f, 0.75f);
        yield return new WaitForSeconds(delay);
        myAnim.SetInteger("ActionNum", -1);
        delay = Random.Range(0f, 3f);
        yield return new WaitForSeconds(delay);
        myAnim.SetInteger("ActionNum", 1);
    }
    public void MagnetInum()
    {
        if (!magnetOn)
        {
            StopAllCoroutines();
            StartCoroutine("Magnet");
        }
    }

    private IEnumerator Magnet()
    {
        // magnetOn is cleared only by Init, so a coin that is never pooled gets magnetised at most
        // once.
        magnetOn = true;
        GameObject player = GameManager.instance.playerAttack.gameObject;
        pickedUp = false;
        float speed = 1f;
        while (!pickedUp)
        {
            transform.position = Vector3.MoveTowards(transform.position, player.transform.position, speed * Time.deltaTime);
            yield return new WaitForEndOfFrame();
            // Speed rises by 1.4 per frame from 1 until it reaches 10.8 after seven steps, then
            // stays there.
            if (speed < 10f)
            {
                speed += 1.4f;
            }
        }
    }
    private bool pickedUp;
    public void PickUp()
    {
        StopAllCoroutines();
        myAnim.SetInteger("ActionNum", 2);
        pickedUp = true;
        if (isXP)
        {
            GameManager.instance.playerLevelManager.GainXP(xPworth);
        }
        else if (GameManager.instance.runSettings.currentRelics.Contains(70))
        {
            GameManager.instance.playerAttack.ChangeEnergyAmount(worth);
            GameManager.instance.procketRelics.RelicProcked(70, 2f);
        }
        else
        {
            GameManager.instance.currency.AddCurrency(worth, 1);
        }
    }


    public void DestroyDelay()
    {
        if(isPooledObject)
        {
            _killAction.Invoke(this);
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
