/*
 * A destructible crystal with 100 HP that randomizes its sprite, flip, tilt and depth on Start.
 * Player projectiles and the DealDamage methods lower HP and run Hit, which plays sounds and
 * pulses the animator. Once HP reaches zero, Hit marks the crystal destroyed, sets ActionNum 3,
 * notifies an attached Boss3 and records a stat.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IceCrystal : MonoBehaviour
{
    public GameObject[] enemies;
    public Animator myAnim;
    public float HP;
    public bool isDestroyed;
    public bool isTutorialCrystal;
    int numOfChilds;
    public Sprite[] baseSprite;
    public SpriteRenderer sprite;
    public SpriteRenderer hitSprite;

    public GameObject frostExplosion;

    public bool isBeingEaten;

    public AudioSource audio;
    public AudioClip hitAudio;
    public AudioClip hitAudio2;
    public AudioClip spawnAudio;

    //boss 3
    public Boss3 boss3;
    public bool isRedPillar;

    void Start()
    {
        HP = 100;
        // Children present now are the crystal's own; a child added later sits at index
        // numOfChilds and gets its animator set to ActionNum 1 on each hit.
        numOfChilds = transform.childCount;

        int ran = Random.Range(0, baseSprite.Length);
        sprite.sprite = baseSprite[ran];
        hitSprite.sprite = sprite.sprite;

        float flip = 1;
        if (Random.Range(0f, 1f) < 0.5f)
        {
            flip = -1f;
        }

        sprite.transform.localScale = new Vector3(flip, 1f, 1f);

        transform.Rotate(0, 0, Random.Range(-7f, 7f));

        // Shifts depth by up to one unit either way along z.
        transform.position = transform.position + Vector3.forward * Random.Range(-1f,1f);

        GameManager.instance.soundEffetcs.PlayAudio(spawnAudio, 0.9f, 1.1f, 0.3f, 8, true, transform.position);

    }

    private void OnTriggerEnter2D(Collider2D other)
    {

        if (other.CompareTag("PlayerProjectile") || other.CompareTag("PlayerProjectileRanged"))
        {
            if (isDestroyed)
            { return; }

            // Restarting Hit lets rapid hits replay the sound and flash instead of running several
            // Hit coroutines at once.
            StopCoroutine("Hit");
            StartCoroutine("Hit");

            // Damage is the x of the projectile's ReturnDamage, multiplied by relic 31's value
            // when the run holds that relic and by 1 otherwise.
            float wandPower = 1;
            if (GameManager.instance.runSettings.currentRelics.Contains(31))
            {
                wandPower = GameManager.instance.GetRelicValue(31);
            }

            HP -= wandPower * other.GetComponent<PlayerDamage>().ReturnDamage(transform.position).x;

        }
    }

    IEnumerator Hit()
    {
        GameManager.instance.soundEffetcs.PlayAudio(hitAudio, 0.9f, 1.1f, 0.3f, 7, true, this.transform.position);
        GameManager.instance.soundEffetcs.PlayAudio(hitAudio2, 0.9f, 1.1f, 0.3f, 14, true, this.transform.position);

        if (transform.childCount > numOfChilds)
        {
            transform.GetChild(numOfChilds).GetComponent<Animator>().SetInteger("ActionNum", 1);
        }

        

        StopCoroutine("SpawnIEnum");
        myAnim.SetInteger("ActionNum", 1);
        // HP is checked only after this frame wait, so damage subtracted right after
        // StartCoroutine still counts: three DealDamage calls leave 10 HP, and the fourth leaves
        // -20 and destroys the crystal.
        yield return new WaitForEndOfFrame();
        myAnim.SetInteger("ActionNum", 0);

        if (HP <= 0 && !isDestroyed)
        {
            myAnim.SetInteger("ActionNum", 3);
            isDestroyed = true;

            if (boss3)
            {
                boss3.CrystalDestroyed(transform.position, isRedPillar);
            }

            GameManager.instance.statCounter.StatChange(58, 1);

        }
    }

    public void DealDamage()
    {
        StartCoroutine("Hit");
        HP -= 30;
    }

    public void DealFatalDamage()
    {
        HP = 0;
        StartCoroutine("Hit");
    }

    void Explode()
    {
        Instantiate(frostExplosion, transform.position + Vector3.up * 1f, Quaternion.identity);
    }

    void Delete()
    {
        Destroy(this.gameObject);
    }
}
