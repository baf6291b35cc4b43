/*
 * Makes breakable scenery that loses HP to player projectiles and runs a one-time destruction
 * sequence when HP reaches zero, or when an enemy-side collider touches it and
 * canBeDestroyedByEnemy is set. Start picks the base sprite and debris set for the current level,
 * so the run's level number must be set before props start. DestroyThis reports to GameManager and
 * spawns drops, debris, coins and relic effects, then starts DeleteDelay, which hides the children
 * and colliders before removing the object. Relic chances are read as percentages from
 * GetRelicValue, and RelicProcked is called each time a relic effect fires.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;

public class Prop : MonoBehaviour {

    public AudioSource audioSource;
    public AudioClip hitAudio;
    public AudioClip destroyAudio;

    public bool canBeDestroyedByEnemy;

    public GameObject wallCollider;
    public BoxCollider2D boxCollider2D;
    public CapsuleCollider2D capsuleCollider2D;

    public GameObject particleSystem1;

    public Animator myAnim;

    public float HP;

    public bool isChair;

    public SpriteRenderer spriteRenderer;
    /// <summary>
    /// Every entry is spawned on destruction, not a random pick.
    /// </summary>
    public GameObject[] dropItems; //item 0 relic item 1 hp item 2 energy/pocket watch

    public bool isEnergyCrate;

    [Header("Level differences")]
    public Sprite[] levelBaseSprites;
    /// <summary>
    /// Built in Start from the four inspector arrays and indexed by level number minus one, so
    /// levels 1 to 4 map to entries 0 to 3.
    /// </summary>
    Sprite[][] wreckParticlesAll;
    public Sprite[] wreckParticles;
    public Sprite[] wreckParticles2;
    public Sprite[] wreckParticles3;
    public Sprite[] wreckParticles4;



    /// <summary>
    /// Checked at the start of DestroyThis and set at its end, so further hits or enemy contacts
    /// during the removal delay don't repeat the drops and relic rolls.
    /// </summary>
    bool isDestroyed;

    // Start is called before the first frame update
    void Start() {

        wreckParticlesAll = new Sprite[4][];
        wreckParticlesAll[0] = wreckParticles;
        wreckParticlesAll[1] = wreckParticles2;
        wreckParticlesAll[2] = wreckParticles3;
        wreckParticlesAll[3] = wreckParticles4;

        // Level 1 reads index 0; a level number of 0, or one above the array length, throws
        // IndexOutOfRangeException.
        spriteRenderer.sprite = levelBaseSprites[GameManager.instance.runSettings.levelNumber - 1];
        // Overwrites the inspector field with the chosen level's set; DestroyThis reads only this
        // field when spawning debris.
        wreckParticles = wreckParticlesAll[GameManager.instance.runSettings.levelNumber - 1];

        // Gives each prop a random z between 0.01 and 0.05, so props at the same x and y don't
        // share one depth.
        transform.position = new Vector3(transform.position.x, transform.position.y, Random.Range(0.01f, 0.05f));
    }

    private void OnTriggerEnter2D(Collider2D other) {
        if (other.CompareTag("PlayerProjectile") || other.CompareTag("PlayerProjectileRanged")) {
            //Relic 31 Praisefull Hands: +33% Damage against Props

            float relic31damage = 1;

            if (GameManager.instance.runSettings.currentRelics.Contains(31)) {
                relic31damage = GameManager.instance.GetRelicValue(31);
            }

            PlayerDamage damageDealer = other.GetComponent<PlayerDamage>();
            // Only the x component of the returned vector counts as damage, scaled by relic 31;
            // e.g. 10 damage with GetRelicValue(31) at 1.33 removes 13.3 HP.
            float calculatedDamage = relic31damage * damageDealer.ReturnDamage(transform.position).x;

            // Damage of zero or less is ignored, as is any projectile whose damageID list holds
            // 20.
            if (calculatedDamage > 0 && !damageDealer.damageID.Contains(20)) {
                HP -= calculatedDamage;
                if (HP <= 0) {
                    DestroyThis();
                } else {
                    myAnim.Play("prop01Hit");
                    if (particleSystem1 != null) {
                        Instantiate(particleSystem1, transform.position, Quaternion.identity);
                    }
                    GameManager.instance.soundEffetcs.PlayAudio(hitAudio, 0.9f, 1.1f, 0.3f, 38, true, transform.position);
                }
            }
        } else if (other.CompareTag("Enemy") || other.CompareTag("EnemyProjectile") || other.CompareTag("PlayerSpawn")) {
            // Enemy bodies, enemy projectiles and player spawn points break the prop outright,
            // whatever its HP.
            if (canBeDestroyedByEnemy) {
                DestroyThis();
            }
        }
    }

    void DestroyThis() {
        if (isDestroyed) {
            return;
        }
        GameManager.instance.PropDestroyed();

        if (dropItems.Length != 0) {
            DropItems();
        }

        GameManager.instance.soundEffetcs.PlayAudio(destroyAudio, 0.9f, 1.1f, 0.3f, 39, true, transform.position);
        Pooler.instance.SmallPuff(transform.position);
        // Hiding the sprite and disabling the collider at once makes the prop vanish and stop
        // taking triggers, while the object stays alive for DeleteDelay.
        spriteRenderer.enabled = false;
        // Expects a BoxCollider2D or a CapsuleCollider2D on this same object.
        if (GetComponent<BoxCollider2D>()) {
            GetComponent<BoxCollider2D>().enabled = false;
        } else {
            GetComponent<CapsuleCollider2D>().enabled = false;
        }
        wallCollider.SetActive(false);

        if (particleSystem1 != null) {
            Instantiate(particleSystem1, transform.position, Quaternion.identity);
        }

        //relic 49 Reverse Waves: +15% chance for destroyed Props to send 2 misilles

        if (GameManager.instance.runSettings.currentRelics.Contains(49)) {
            // A relic value of 15 fires when the 0 to 100 roll is below 15.
            if (Random.Range(0, 100f) < GameManager.instance.GetRelicValue(49)) {
                // i takes -1 and then 1: one missile starts a unit below and moves down at speed
                // 5, the other starts a unit above and moves up.
                for (int i = -1; i < 2; i = i + 2) {
                    Pooler.instance.EventProjectile(transform.position + (Vector3.up * i), Vector3.up * (5 * i));
                }
                GameManager.instance.procketRelics.RelicProcked(49, 2f);
            }
        }

        //relic 50 Other Hand: +15% chance for destroyed Props to send 2 misilles

        if (GameManager.instance.runSettings.currentRelics.Contains(50)) {
            if (Random.Range(0, 100f) < GameManager.instance.GetRelicValue(50)) {
                // Same pattern on the x axis: one missile goes left and one goes right.
                for (int i = -1; i < 2; i = i + 2) {
                    Pooler.instance.EventProjectile(transform.position + (Vector3.right * i), Vector3.right * (5 * i));
                }
                GameManager.instance.procketRelics.RelicProcked(50, 2f);
            }
        }

        //51 Murder Babushka : +15% Chance for broken prop to generete a new table with chair

        if (GameManager.instance.runSettings.currentRelics.Contains(51)) {
            if (Random.Range(0, 100f) < GameManager.instance.GetRelicValue(51)) {
                // Runs on this object, which lives 0.5 s more in DeleteDelay, long enough for the
                // coroutine's 0.25 s wait to finish.
                StartCoroutine(SpawnPropBabushka());
                GameManager.instance.procketRelics.RelicProcked(51, 2f);
            }
        }

        
        // Stat 12 counts every destroyed prop; stat 13 counts energy crates only.
        GameManager.instance.statCounter.StatChange(12, 1);
        if (isEnergyCrate) {
            GameManager.instance.statCounter.StatChange(13, 1);
            //BREAK PROP WITH ENERGY
        }

        //relic 53 Energy Relic Buffer: +4 Max Energy When Destroying Energy Drop Box
        if (GameManager.instance.runSettings.currentRelics.Contains(53) && isEnergyCrate) {
            // The relic value is rounded to a whole number and added to the run's extra max
            // energy, then the energy UI is rebuilt to show it.
            GameManager.instance.runSettings.extraMaxEnergy += Mathf.RoundToInt( GameManager.instance.GetRelicValue(53));
            GameManager.instance.playerAttack.EnergySliderUiStart();
            GameManager.instance.procketRelics.RelicProcked(53, 2f);
        }

        // 173 Foolproof Explosives: 16% to explode on prop destruction
        if (GameManager.instance.runSettings.currentRelics.Contains(173)) {
            if (Random.Range(0, 100f) < GameManager.instance.GetRelicValue(173)) {
                Instantiate(GameManager.instance.eventPlayerExplosion, transform.position, Quaternion.identity);
                GameManager.instance.procketRelics.RelicProcked(173, 2f);
            }
        }

        //236 Healthy Props: +5% chance on  prop destruction to spawn 420HP : +5%
        if (GameManager.instance.runSettings.currentRelics.Contains(236)) {
            if (Random.Range(0, 100f) < GameManager.instance.GetRelicValue(236)) {
                Instantiate(GameManager.instance.powerUpManager.soulHealthDrop, transform.position, Quaternion.identity);
                GameManager.instance.procketRelics.RelicProcked(236, 2f);
            }
        }

        // Spawns one debris piece per sprite in the level's set, each at a small random depth
        // offset, with a random x,y vector between -10 and 10.
        for (int i = 1; i <= wreckParticles.Length; i++) {
            Pooler.instance.PropDebris(transform.position + Vector3.forward * Random.Range(0, 0.2f), wreckParticles[i - 1], new Vector3(Random.Range(-10f, 10f), Random.Range(-10f, 10f), 0));
        }

        //check for relic - coin chance

        float coinChance = 0.05f;

        if (GameManager.instance.runSettings.currentRelics.Contains(46)) {
            // Replaces the 5% base chance; the percentage is scaled to a fraction, e.g. 12 becomes
            // 0.12.
            coinChance = GameManager.instance.GetRelicValue(46) * 0.01f;
        }

        if (Random.Range(0, 1f) < coinChance) {
            GameManager.instance.GetComponent<Currency>().SpawnCoins(transform.position, Random.Range(1, 2));
        }

        isDestroyed = true;
        StartCoroutine("DeleteDelay");
    }

    /// <summary>
    /// Removal happens in two steps: after 0.1 s the child objects are hidden and the assigned
    /// colliders disabled, and after another 0.4 s the object is destroyed, 0.5 s in total.
    /// </summary>
    IEnumerator DeleteDelay() {
        yield return new WaitForSeconds(0.1f);
        foreach (Transform shadow in transform) {
            shadow.gameObject.SetActive(false);
        }

        if (boxCollider2D) {
            boxCollider2D.enabled = false;
        }
        if (capsuleCollider2D) {
            capsuleCollider2D.enabled = false;
        }

        yield return new WaitForSeconds(0.4f);
        Destroy(gameObject);
    }

    void DropItems() {
        for (int i = 0; i < dropItems.Length; i++) {
            GameObject objectdrop = Instantiate(dropItems[i], transform.position + new Vector3(Random.Range(0.5f, -0.5f), Random.Range(0.5f, -0.5f), 0), Quaternion.identity);
            // Instantiated copies carry their prefab's name, so this check picks out energy and
            // health drops and files them under collectableCloset.
            if (objectdrop.name.Contains("EnergyDrop") || objectdrop.name.Contains("HealthDrop")) {
                objectdrop.transform.parent = GameManager.instance.collectableCloset.transform;
            }
        }
    }

    /// <summary>
    /// Spawns a random prop from the no-table list at this spot and keeps its children hidden for
    /// 0.25 s before showing them.
    /// </summary>
    IEnumerator SpawnPropBabushka() {
        GameObject propSpawn = Instantiate(GameManager.instance.allPropsNoTables[Random.Range(0, GameManager.instance.allPropsNoTables.Length)], transform.position, Quaternion.identity);

        foreach (Transform shadow in propSpawn.transform) {
            shadow.gameObject.SetActive(false);
        }

        yield return new WaitForSeconds(0.25f);
        foreach (Transform shadow in propSpawn.transform) {
            shadow.gameObject.SetActive(true);
        }

    }

}
