/*
 * The player's empowered projectile, whose behaviour the run's relics change at spawn: colour by
 * outfit, a chance to turn back, growth over time, rising damage, size and damage changes, and
 * splitting. Start reads each relic once and sets flags that Update applies every frame. Copies
 * made by the split are marked as not player-spawned. They skip the size, damage-ID and split
 * effects gated on playerSpawned, but they still roll the other effects.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EmpoweredAttack : MonoBehaviour
{
    public Rigidbody2D body2D;

    bool hasMegaphone;
    bool hasTennisRacket;
    private float biggerer;
    public bool playerSpawned = true;
    public ParticleSystem particleSystem;
    public Gradient[] gradients;

    public PlayerDamage playerDamage;

    private void Start()
    {
        var colorModule = particleSystem.colorOverLifetime;
        colorModule.color = gradients[GameManager.instance.runSettings.selectedOutfitNum];
        if (GameManager.instance.runSettings.currentRelics.Contains(6))
        {
            // The relic value is a percent chance, so a value of 25 reverses about one shot in
            // four.
            if (Random.Range(0f, 100f) < GameManager.instance.GetRelicValue(6))
            {
                StartCoroutine(ReturnBoomerang());
                GameManager.instance.procketRelics.RelicProcked(6, 2f);
            }
        }
        if (GameManager.instance.runSettings.currentRelics.Contains(16))
        {
            hasMegaphone = true;
            biggerer = 1f + (GameManager.instance.GetRelicValue(16) * 0.01f);
            GameManager.instance.procketRelics.RelicProcked(16, 2f);
        }
        if (GameManager.instance.runSettings.currentRelics.Contains(151))
        {
            hasTennisRacket = true;
        }
        if (playerSpawned && GameManager.instance.runSettings.currentRelics.Contains(30))
        {
            transform.localScale *= 1 + (GameManager.instance.GetRelicValue(30) * 0.01f);
        }
        if (playerSpawned && GameManager.instance.runSettings.currentRelics.Contains(165))
        {
            transform.localScale *= 0.7f; //70% of the original size
            playerDamage.damage *= 1f + (GameManager.instance.GetRelicValue(165) * 0.01f);
        }
        if (GameManager.instance.runSettings.currentRelics.Contains(84))
        {
            if (playerSpawned)
            {
                StartCoroutine(PowerCleaver());
            }
        }
        if (playerSpawned && GameManager.instance.runSettings.currentRelics.Contains(167))
        {
            playerDamage.damageID.Add(16);
        }
            
    }
    IEnumerator ReturnBoomerang()
    {
        yield return new WaitForSeconds(1.3f);
        body2D.velocity = -body2D.velocity;
    }
    IEnumerator PowerCleaver()
    {
        yield return new WaitForSeconds(0.5f);
        GameObject newBlade = this.gameObject;
        for (int i = -1; i < 2; i += 2)
        {
            // The velocity is turned 90 degrees clockwise to get the side direction, and i of -1
            // and 1 places a copy 1.25 units to either side.
            GameObject splitBlade = Instantiate(newBlade, transform.position + (Quaternion.Euler(0, 0, -90) * (Vector3)body2D.velocity.normalized * (i * 1.25f)), transform.rotation);
            splitBlade.GetComponent<EmpoweredAttack>().playerSpawned = false;
            // Each copy is angled 10 degrees outward from the original heading.
            splitBlade.GetComponent<Rigidbody2D>().velocity = Quaternion.Euler(0, 0, -i * 10) * body2D.velocity;
            splitBlade.transform.localScale = transform.localScale / 1.25f;
        }
        // The original is removed, which leaves only the two smaller copies.
        Destroy(this.gameObject);
    }

    private void Update()
    {
        if (hasMegaphone) 
        {
            // Growth is linear: a relic value of 20 adds 1.2 to each scale axis per second.
            transform.localScale += Vector3.one * biggerer * Time.deltaTime;    
        }
        if (hasTennisRacket)
        {
            // Damage compounds per frame: a value of 10 multiplies it by about 1.105 each second.
            playerDamage.damage += playerDamage.damage * GameManager.instance.GetRelicValue(151) * 0.01f * Time.deltaTime;
        }
    }
}
