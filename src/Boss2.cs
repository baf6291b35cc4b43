using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Second boss. Player hits only count while the boss is chained: each wave drops chain pieces
/// around the room, every piece the player picks up is pulled to the boss (Boss2ChainPiece), and
/// when the last one arrives the boss is open to damage for a short window, as the other bosses
/// are after their own phases.
/// </summary>
public class Boss2 : MonoBehaviour
{
    public Animator myAnim;
    public BoxCollider2D damageCollider;

    public Material materialSolidWhite;
    private Material materialBase;
    public SpriteRenderer sprite;

    float maxHealth;
    public float health;

    public Animator progressBarAnim;

    public GameObject newCamTarget;
    CameraController cameraController;

    bool hasStarted = false;

    [Header("Chain Pieces")]
    public GameObject chainPiecePrefab;
    public int chainPiecesPerWave = 3;
    int chainPiecesLeft;

    [Header("Death")]
    public GameObject explosionPrefab;
    public GameObject gemPrefab;

    [Header("Sound")]
    public AudioSource audioSource;
    public AudioClip hitSound1;
    public AudioClip hitSound2;

    /// <summary>
    /// No hit counts until the first chain is complete; each window then allows up to this much
    /// damage.
    /// </summary>
    float maxDamageThisCycle = 0f;
    bool isDamagedThisFrame = false;

    void Awake()
    {
        // Set here, before GM_Boss2.Start reads health for the bar's maximum. Relics 217 and 248
        // scale max health by a percentage, as for the other bosses.
        maxHealth = GetComponent<EnemyHealth>().maxHP;
        if (GameManager.instance.runSettings.currentRelics.Contains(217))
        {
            maxHealth *= 1f + GameManager.instance.GetRelicValue(217) * 0.01f;
        }
        if (GameManager.instance.runSettings.currentRelics.Contains(248))
        {
            maxHealth *= 1f - GameManager.instance.GetRelicValue(248) * 0.01f;
        }
        health = maxHealth;
        materialBase = sprite.material;
    }

    void Start()
    {
        Debug.Log("Boss 2 start");
        cameraController = FindObjectOfType<CameraController>();
    }

    public void StartBoss()
    {
        if (hasStarted)
        {
            return;
        }
        StopCoroutine("StartInum");
        StartCoroutine("StartInum");
    }

    IEnumerator StartInum()
    {
        // Repeat StartBoss calls do nothing once the intro has begun.
        if (hasStarted)
        {
            yield break;
        }
        hasStarted = true;
        yield return new WaitForSeconds(0.5f);
        cameraController.target = gameObject;
        GameManager.instance.musicManager.ChangeClip("BossMusic", 1f);

        yield return new WaitForSeconds(2f);
        myAnim.SetInteger("ActionNum", 1);
        yield return new WaitForSeconds(1.5f);
        cameraController.target = newCamTarget;
        GetComponent<EnemyHealth>().isAlive = true;
        progressBarAnim.SetInteger("ActionNum", 2);
        yield return new WaitForSeconds(1f);

        StartCoroutine("ChainWave");
    }

    IEnumerator ChainWave()
    {
        chainPiecesLeft = chainPiecesPerWave;
        for (int i = 0; i < chainPiecesPerWave; i++)
        {
            Instantiate(chainPiecePrefab, GameManager.instance.GetRandomWalkableSMALL(), Quaternion.identity);
            yield return new WaitForSeconds(0.2f);
        }
    }

    /// <summary>
    /// Called by each chain piece as it reaches the boss; the last piece of the wave chains the boss.
    /// </summary>
    public void ChainPieceCollected()
    {
        chainPiecesLeft--;
        if (chainPiecesLeft == 0)
        {
            StartCoroutine("TriggerVulnerabilityInum");
        }
    }

    IEnumerator TriggerVulnerabilityInum()
    {
        // Without relic 227 one window can take all of the boss's health; with it only that
        // percentage of max health.
        maxDamageThisCycle = maxHealth;
        if (GameManager.instance.runSettings.currentRelics.Contains(227))
        {
            maxDamageThisCycle = maxHealth * GameManager.instance.GetRelicValue(227) * 0.01f;
        }
        cameraController.ScreenShake(0.2f, 0.6f);
        myAnim.SetInteger("ActionNum", -2);
        progressBarAnim.SetInteger("ActionNum", 1);
        isDamagedThisFrame = false;

        // The window ends after 5 seconds, or as soon as this cycle's damage is spent.
        float exhaustedDuration = 5f;
        while (maxDamageThisCycle > 0 && exhaustedDuration > 0)
        {
            yield return null;
            exhaustedDuration -= Time.deltaTime;
        }

        maxDamageThisCycle = 0f;
        progressBarAnim.SetInteger("ActionNum", 2);
        myAnim.SetInteger("ActionNum", 0);
        yield return new WaitForSeconds(2f);
        StartCoroutine("ChainWave");
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (isDamagedThisFrame || maxDamageThisCycle <= 0)
        {
            return;
        }

        // Blocks a second hit in the same physics step; FlashInum clears it.
        isDamagedThisFrame = true;

        if (other.CompareTag("PlayerProjectile") || other.CompareTag("PlayerProjectileRanged"))
        {
            float damage = other.GetComponent<PlayerDamage>().ReturnDamage(transform.position).x;
            if (GameManager.instance.runSettings.currentRelics.Contains(4))
            {
                damage *= 1f + GameManager.instance.GetRelicValue(4) * 0.01f;
            }

            if (GameManager.instance.CheckDamageID(other.GetComponent<PlayerDamage>().damageID, 21) || GameManager.instance.CheckDamageID(other.GetComponent<PlayerDamage>().damageID, 23))
            {
                damage *= 2;
            }

            maxDamageThisCycle -= damage;
            health -= damage;

            // A hit past the cap gives the overshoot back, so one window never takes more than
            // the cap.
            if (maxDamageThisCycle < 0)
            {
                health -= maxDamageThisCycle;
                if (GameManager.instance.runSettings.currentRelics.Contains(227))
                {
                    GameManager.instance.procketRelics.RelicProcked(227, 2f);
                }
            }

            if (health <= 0)
            {
                health = 0;
                StopAllCoroutines();
                StartCoroutine("Death");
            }
            StopCoroutine("FlashInum");
            StartCoroutine("FlashInum");
        }
        else
        {
            isDamagedThisFrame = false;
        }
    }

    IEnumerator FlashInum()
    {
        sprite.material = materialSolidWhite;
        yield return new WaitForFixedUpdate();
        isDamagedThisFrame = false;
        audioSource.pitch = Random.Range(0.9f, 1.1f);
        switch (Random.Range(0, 2))
        {
            case 0:
                audioSource.PlayOneShot(hitSound1);
                break;
            case 1:
                audioSource.PlayOneShot(hitSound2);
                break;
        }
        yield return new WaitForSeconds(0.1f);
        sprite.material = materialBase;
    }

    IEnumerator Death()
    {
        damageCollider.enabled = false;

        if (GameManager.instance.isSteamBuild && !GameManager.instance.runSettings.anyPositiveModifierEnabled)
        {
            GameManager.instance.steamIntegration.UnlockAchievement("ACH_DefeatBoss2");
        }

        for (int i = 0; i < 15; i++)
        {
            Vector3 offset = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), 0);
            Instantiate(explosionPrefab, transform.position + offset + new Vector3(0f, 1.2f, 0), Quaternion.Euler(0f, 0f, Random.Range(0, 360)));
            yield return new WaitForSeconds(0.2f);
            if (i == 12)
            {
                sprite.material = materialSolidWhite;
            }
        }

        foreach (SpriteRenderer item in GetComponentsInChildren<SpriteRenderer>())
        {
            item.enabled = false;
        }
        sprite.enabled = false;

        // Relic 45 multiplies the coins by its rounded value.
        int coinCount = 21;
        if (GameManager.instance.runSettings.currentRelics.Contains(45))
        {
            coinCount *= Mathf.RoundToInt(GameManager.instance.GetRelicValue(45));
            GameManager.instance.procketRelics.RelicProcked(45, 2f);
        }

        GameManager.instance.GetComponent<Currency>().SpawnRandomSHAIT(coinCount, 7);
        GameManager.instance.playerLevelManager.SpawnExperience(transform.position, true, false);

        // The second gem drops while it is still locked; otherwise the room is cleared at once.
        if (GameManager.instance.saveLoad.unlockedGems[1] < 0)
        {
            Instantiate(gemPrefab, new Vector3(0, 0, -0.14f), Quaternion.identity);
        }
        else
        {
            FindObjectOfType<Stairs>().RoomCleared();
        }

        GameManager.instance.powerUpManager.DropHealth(new Vector3(-1.5f, 0f, -0.14f), false);
        GameManager.instance.powerUpManager.DropHealth(new Vector3(1.5f, 0f, -0.14f), false);

        cameraController.target = GameManager.instance.playerAttack.gameObject;

        GameManager.instance.statCounter.StatChange(10, 1);

        // A kill at full health earns relic 55 if it is still locked.
        if (GameManager.instance.runSettings.playerMaxHP == GameManager.instance.runSettings.playerHealthHolder && GameManager.instance.saveLoad.unlockedRelics[55] != 1)
        {
            GameManager.instance.newStuff.Add(55);
        }

        if (!GameManager.instance.wasHitThisRoom)
        {
            if (GameManager.instance.isSteamBuild && !GameManager.instance.runSettings.anyPositiveModifierEnabled)
            {
                GameManager.instance.steamIntegration.UnlockAchievement("ACH_DefeatBoss2NoDamage");
            }
        }

        FindObjectOfType<GM_Boss2>().BossDefeated();
        Destroy(gameObject);
    }
}
