/*
 * Runs the player's three ability slots during a run: slot 0 holds the outfit's base ability and
 * slots 1 and 2 hold up to two equipped gem skills. Start registers this component with
 * GameManager, reads the outfit, and calls AssignSpritesAndNumbers, which fills the per-slot
 * arrays through SetCooldown. Update then counts cooldowns down, refreshes the button visuals and
 * turns key presses into UseSelectedBasicAbility or UseSelectedAbility. Those pay the cost and
 * restart the cooldown. Many effects are scaled or extended by relic ids and gem upgrades read
 * from GameManager. The corrupted outfit (outfit 2) pays with soul HP and max energy instead of
 * energy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using TMPro;
using Pathfinding;

public class Skills : MonoBehaviour
{
    /// <summary>
    /// When false, Update skips everything, including cooldown countdown and button refresh.
    /// </summary>
    public bool canUseSkill = true;
    public PlayerAttack playerAttack;

    public AudioSource audioSource;
    [Header("SPRITES")]
    public Sprite[] skillIconSprites;
    public Sprite[] baseSkillIconSprites;
    public Sprite baseButtonSprite;
    public Sprite readyButtonSprite;
    public Sprite outOfManaButtonSprite;

    [Header("UI STUFF")]
    public Image[] skillIcons;
    public Image[] cooldownImages;
    public Image[] buttonImages;
    public TextMeshProUGUI[] energyCostTexts;

    [Header("NUMBERS")]
    public float[] coolDowns = new float[4];
    /// <summary>
    /// Remaining cooldown seconds per slot. A slot can be used when this is at or below zero.
    /// </summary>
    public float[] coolDownHolders = new float[4];
    public int[] energyCosts = new int[4];
    /// <summary>
    /// Slot 0 holds a negative outfit code (-1 zombie, -2 unicorn, -3 knight). Slots 1 and 2 hold a
    /// gem id, or -1 when empty.
    /// </summary>
    public int[] slotSkillNums = new int[4];

    [Header("BASE ABILITY")]
    public GameObject zombie;
    public AudioClip zombieSpawnSound;
    public List<PlayerZombie> currentZombiesList;
    public GameObject fearExplosionPrefab;
    public Image[] soulHeartImages;
    public Sprite[] soulHeartSprites;
    /// <summary>
    /// Set only by CorruptedOutfitStart. It switches every cost check from energy to soul HP.
    /// </summary>
    bool isCorruptedOutfit;

    [Header("2# POWER")]
    public GameObject crystalPlayerProjectile;
    public AudioClip splitAttackSound;

    [Header("3# POWER")]
    public GameObject swordHit;
    [SerializeField]
    public LayerMask wallLayer;

    public Animator controlsAnim;

    [Header("RELIC STUFF")]
    public Material zombieCloneMaterial;

    [Header("OTHER")]
    public GameObject playerOrbitalStrike;

    PlayerInput playerInput;

    /// <summary>
    /// Lets Update keep running while the game is paused for the ability tutorial.
    /// </summary>
    bool isTutorialOpen;

    void Start()
    {
        playerAttack = FindObjectOfType<PlayerAttack>();
        GameManager.instance.skills = this;
        playerInput = GameManager.instance.playerInput;
        // Clears zombies carried in the serialized list, so each run starts with none tracked
        // here.
        currentZombiesList.Clear();

        if (GameManager.instance.runSettings.selectedOutfitNum == 2)
            CorruptedOutfitStart();

        AssignSpritesAndNumbers();

        StartCoroutine(HandleRottenInstruments());
    }

    /// <summary>
    /// Guards HandleRottenInstruments so its relic spawns happen once per component, even if the
    /// coroutine is started again.
    /// </summary>
    bool rottenStart;
    /// <summary>
    /// One second after Start, starts zombie spawns for relics 7, 113 and 201. Each check is one
    /// frame apart. Relic 201 asks for 10000 zombies, spaced by its relic value in seconds instead
    /// of the default 0.1.
    /// </summary>
    IEnumerator HandleRottenInstruments()
    {
        yield return new WaitForSeconds(1f);
        if (rottenStart)
            yield break;

        rottenStart = true;

        if (GameManager.instance.runSettings.currentRelics.Contains(7))
        {
            StartCoroutine(SpawnZombiesInum(Mathf.RoundToInt(GameManager.instance.GetRelicValue(7))));
            GameManager.instance.procketRelics.RelicProcked(7, 2f);
        }
        yield return new WaitForEndOfFrame();

        if (GameManager.instance.runSettings.currentRelics.Contains(113))
        {
            StartCoroutine(SpawnZombiesInum(Mathf.RoundToInt(GameManager.instance.GetRelicValue(113))));
            GameManager.instance.procketRelics.RelicProcked(113, 2f);
        }
        yield return new WaitForEndOfFrame();

        if (GameManager.instance.runSettings.currentRelics.Contains(201))
        {
            StartCoroutine(SpawnZombiesInum(10000, GameManager.instance.GetRelicValue(201)));
            GameManager.instance.procketRelics.RelicProcked(201, 2f);
        }
    }

    /// <summary>
    /// Pauses with Time.timeScale 0 and blocks the pause menu. It then waits for the first Ability
    /// 1 press. isTutorialOpen lets Update run its checks while paused, and Time.deltaTime is 0
    /// then, so cooldowns do not advance.
    /// </summary>
    public void OpenAbilityTutorial()
    {
        GameManager.instance.saveLoad.tutorialNum = 3;
        GameManager.instance.gameIsPaused = true;
        isTutorialOpen = true;
        controlsAnim.SetInteger("ActionNum", -1);
        Time.timeScale = 0f;
        if (GameManager.instance.pauseMenu != null)
        {
            GameManager.instance.pauseMenu.canBePaused = false;
        }

        StartCoroutine(AbilityTutorialIenum());
    }
    /// <summary>
    /// WaitForEndOfFrame still resumes while timeScale is 0, so polling goes on during the pause.
    /// </summary>
    IEnumerator AbilityTutorialIenum()
    {
        while (!playerInput.actions["Ability 1"].WasPressedThisFrame())
        {
            yield return new WaitForEndOfFrame();
        }
        CloseAbilityTutorial();
    }

    public void CloseAbilityTutorial()
    {
        // Undoes each change made by OpenAbilityTutorial, restoring the time scale to 1 and
        // allowing pausing again.
        controlsAnim.SetInteger("ActionNum", 1);
        Time.timeScale = 1f;
        GameManager.instance.gameIsPaused = false;
        isTutorialOpen = false;
        GameManager.instance.pauseMenu.canBePaused = true;
    }

    void Update()
    {
        // The paused check yields to the tutorial flag, so the tutorial's ability press can still
        // be handled.
        if (!canUseSkill || (GameManager.instance.gameIsPaused && !isTutorialOpen))
            return;

        // The button visuals below are refreshed even while the player is dodging or unable to
        // move. Only the input handling further down is blocked by that.
        for (int i = 0; i < 3; i++)
        {
            if (coolDownHolders[i] > 0)
            {
                coolDownHolders[i] -= Time.deltaTime;
                // Fill runs from 1 down to 0 over the slot's cooldown. For example, 5 seconds left
                // of 10 gives 0.5.
                cooldownImages[i].fillAmount = coolDownHolders[i] / coolDowns[i];
            }

            // Affordability: a normal outfit needs the slot's cost at or below current energy. The
            // corrupted outfit needs soul HP above 1, whatever the slot's cost.
            if ((energyCosts[i] <= GameManager.instance.runSettings.currentEnergy && !isCorruptedOutfit) || (isCorruptedOutfit && GameManager.instance.runSettings.playerSoulHP > 1))
            {
                if (coolDownHolders[i] <= 0)
                {
                    // If the slot is affordable but still cooling down, the sprite is left as is.
                    // The use handlers set it to the base sprite.
                    buttonImages[i].sprite = readyButtonSprite;
                }
                energyCostTexts[i].color = new Color32(157, 239, 90, 255);
                soulHeartImages[i].sprite = soulHeartSprites[0];
            }
            else
            {
                // Not affordable: shows the out-of-mana sprite once the cooldown ends, and the
                // base sprite while it is still running.
                if (coolDownHolders[i] <= 0)
                {
                    buttonImages[i].sprite = outOfManaButtonSprite;
                }
                else
                {
                    buttonImages[i].sprite = baseButtonSprite;
                }
                energyCostTexts[i].color = new Color32(239, 90, 90, 255);
                soulHeartImages[i].sprite = soulHeartSprites[1];
            }
        }

        if (playerAttack.isDodging || !playerAttack.canMove || GameManager.instance.isMakingDecision)
            return;

        // Relic 40 shortens every cooldown started this frame by its value as a percent. For
        // example, value 20 gives a multiplier of 0.8, so a 10 second cooldown becomes 8.
        float coolDownMultiplier = 1f;
        if (GameManager.instance.runSettings.currentRelics.Contains(40))
        {
            coolDownMultiplier *= (1f - GameManager.instance.GetRelicValue(40) * 0.01f);
        }

        // Slot 0 always holds the outfit ability, so it needs no empty-slot check, unlike slots 1
        // and 2.
        if (playerInput.actions["Ability 1"].WasPressedThisFrame() && coolDownHolders[0] <= 0)
        {
            if ((energyCosts[0] <= GameManager.instance.runSettings.currentEnergy && !isCorruptedOutfit) || (isCorruptedOutfit && GameManager.instance.runSettings.playerSoulHP > 1))
            {
                UseSelectedBasicAbility(coolDownMultiplier);
            }
        }

        if (playerInput.actions["Ability 2"].WasPressedThisFrame() && coolDownHolders[1] <= 0 && slotSkillNums[1] != -1)
        {
            if ((energyCosts[1] <= GameManager.instance.runSettings.currentEnergy && !isCorruptedOutfit) || (isCorruptedOutfit && GameManager.instance.runSettings.playerSoulHP > 1))
            {
                UseSelectedAbility(slotSkillNums[1], 1, coolDownMultiplier);
                buttonImages[1].sprite = baseButtonSprite;
            }
        }

        if (playerInput.actions["Ability 3"].WasPressedThisFrame() && coolDownHolders[2] <= 0 && slotSkillNums[2] != -1)
        {
            if ((energyCosts[2] <= GameManager.instance.runSettings.currentEnergy && !isCorruptedOutfit) || (isCorruptedOutfit && GameManager.instance.runSettings.playerSoulHP > 1))
            {
                UseSelectedAbility(slotSkillNums[2], 2, coolDownMultiplier);
                buttonImages[2].sprite = baseButtonSprite;
            }
        }
    }

    /// <summary>
    /// Runs the ability for the selected outfit and counts its use in the stats. It then starts the
    /// slot 0 cooldown and pays the cost: soul HP for the corrupted outfit, energy otherwise. An
    /// outfit number outside 0 to 2 still pays and cools down, with no effect.
    /// </summary>
    void UseSelectedBasicAbility(float coolDownMultiplier)
    {
        switch (GameManager.instance.runSettings.selectedOutfitNum)
        {
            case 0: //Zombie
                SpawnZombies();
                audioSource.PlayOneShot(zombieSpawnSound);
                playerAttack.UseSkill(true);
                GameManager.instance.statCounter.StatChange(63, 1);
                break;
            case 1: //Unicorn
                ZapStart();
                GameManager.instance.statCounter.StatChange(64, 1);
                break;
            case 2: //Knight
                FearExplosion();
                playerAttack.UseSkill(true);
                GameManager.instance.statCounter.StatChange(62, 1);
                break;
        }

        coolDownHolders[0] = coolDowns[0] * coolDownMultiplier;
        buttonImages[0].sprite = baseButtonSprite;
        if (isCorruptedOutfit)
        {
            CorruptedOutfitUsedAbility();
        }
        else
        {
            playerAttack.ChangeEnergyAmount(-energyCosts[0]);
        }

        AnyAbilityUsed();
    }

    /// <summary>
    /// Ids above 3 return before paying, starting a cooldown or firing relics. Negative ids cannot
    /// reach here from Update, because empty slots are filtered out first.
    /// </summary>
    void UseSelectedAbility(int skillNum, int skillSlotNum, float coolDownMultiplier)
    {
        if (skillNum > 3)
            return;

        switch (skillNum)
        {
            case 0:
                RollingAttackStart();
                break;
            case 1:
                SplitShotPowerStart();
                break;
            case 2:
                SwordsStrikeStart();
                break;
            case 3:
                HeroLandingStart();
                break;
        }


        // Adds one per use to this gem's entry in the saved unlockedGems counters.
        GameManager.instance.saveLoad.unlockedGems[skillNum] += 1;

        coolDownHolders[skillSlotNum] = coolDowns[skillSlotNum] * coolDownMultiplier;
        if (isCorruptedOutfit)
        {
            CorruptedOutfitUsedAbility();
        }
        else
        {
            playerAttack.ChangeEnergyAmount(-energyCosts[skillSlotNum]);
        }

        AnyAbilityUsed();
    }

    /// <summary>
    /// Corrupted payment: one point of soul damage, and 5 less extra max energy. The penalty is
    /// held at -19 or above. For example, -15 goes to -20 and is then set back to -19. The energy
    /// slider is rebuilt, and a zero change re-applies the new maximum.
    /// </summary>
    void CorruptedOutfitUsedAbility()
    {
        GameManager.instance.playerHealth.HealthChange(0, -1);
        GameManager.instance.runSettings.extraMaxEnergy -= 5;
        if (GameManager.instance.runSettings.extraMaxEnergy <= -20)
        {
            GameManager.instance.runSettings.extraMaxEnergy = -19;
        }
        GameManager.instance.playerAttack.EnergySliderUiStart();
        GameManager.instance.playerAttack.ChangeEnergyAmount(0);
    }

    /// <summary>
    /// Extra relic effects for any ability use. Relic 52 raises a ring of props around the player.
    /// Relic 69 drops its value in coins at the player.
    /// </summary>
    void AnyAbilityUsed()
    {
        if (GameManager.instance.runSettings.currentRelics.Contains(52))
        {
            SpawnBoxesWoodenShield();
            GameManager.instance.procketRelics.RelicProcked(52, 2f);
        }
        if (GameManager.instance.runSettings.currentRelics.Contains(69))
        {
            GameManager.instance.currency.SpawnCoins(GameManager.instance.playerAttack.transform.position, Mathf.RoundToInt(GameManager.instance.GetRelicValue(69)));
            GameManager.instance.procketRelics.RelicProcked(69, 2f);
        }
    }

    /// <summary>
    /// Clears the cooldowns of every slot in coolDownHolders. It expects cooldownImages to have at
    /// least as many entries.
    /// </summary>
    public void ResetCooldowns()
    {
        for (int i = 0; i < coolDownHolders.Length; i++)
        {
            coolDownHolders[i] = 0;
            cooldownImages[i].fillAmount = 0f;
        }
    }

    // since we just opened run, we know that we have only selected outfit and gems we fight and exploration in the slots
    void AssignSpritesAndNumbers()
    {
        slotSkillNums[1] = -1;
        slotSkillNums[2] = -1;

        // Outfit 0, 1 or 2 maps to -1, -2 or -3. The icon index below maps it back, so outfit 2
        // reads baseSkillIconSprites[2].
        slotSkillNums[0] = -1 * (1 + GameManager.instance.runSettings.selectedOutfitNum);
        skillIcons[0].sprite = baseSkillIconSprites[(-slotSkillNums[0]) - 1];
        SetCooldown(slotSkillNums[0], 0);

        int nextSlot = 1;

        // k counts positions in equipedGems. Only the first two positions are checked, and empty
        // ones (-1) are skipped. For example, [-1, 2, 0] puts gem 2 in slot 1 and leaves slot 2
        // empty.
        int k = 0;

        foreach (int gemId in GameManager.instance.runSettings.equipedGems)
        {
            if (gemId > -1 && k < 2)
            {
                slotSkillNums[nextSlot] = gemId;
                skillIcons[nextSlot].sprite = skillIconSprites[gemId];
                SetCooldown(gemId, nextSlot);
                nextSlot++;
            }
            k++;
        }

        // Hides every button from the first unused slot onward. Empty slots keep -1, which Update
        // uses to ignore their input.
        for (int i = nextSlot; i < buttonImages.Length; i++)
        {
            buttonImages[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Sets a slot's base cooldown and cost for a skill id, then applies relic changes to the cost.
    /// Ids not in the switch keep whatever the slot held before.
    /// </summary>
    void SetCooldown(int skillID, int currentSlot)
    {
        cooldownImages[currentSlot].fillAmount = 0f;

        switch (skillID)
        {
            case -1: // OUTFIT ZOMBIE
                coolDowns[currentSlot] = 8f;
                energyCosts[currentSlot] = 5;
                break;
            case -2: // OUTFIT UNICORN
                coolDowns[currentSlot] = 4f;
                if (GameManager.instance.runSettings.currentRelics.Contains(233))
                {
                    coolDowns[currentSlot] -= GameManager.instance.GetRelicValue(233);
                }
                energyCosts[currentSlot] = 3;
                if (GameManager.instance.runSettings.currentRelics.Contains(101))
                {
                    energyCosts[currentSlot] = 1;
                }
                break;
            case -3: // OUTFIT KNIGHT
                coolDowns[currentSlot] = 12f;
                energyCosts[currentSlot] = 5;
                break;
            case 0:
                coolDowns[currentSlot] = 10f;
                energyCosts[currentSlot] = 8;
                break;
            case 1:
                coolDowns[currentSlot] = 10f;
                energyCosts[currentSlot] = 8;
                break;
            case 2:
                coolDowns[currentSlot] = 10f;
                energyCosts[currentSlot] = 8;
                break;
            case 3:
                coolDowns[currentSlot] = 10f;
                energyCosts[currentSlot] = 8;
                break;
        }

        // Each percent relic rounds after it is applied, so their order changes the result. For
        // example, cost 8 with relic 58 at 25 becomes 6, and relic 219 at 50 then makes it 9.
        // Relic 57 affects only outfit abilities, 58 only gems, and the rest affect both.
        if (GameManager.instance.runSettings.currentRelics.Contains(57) && skillID < 0)//relic ReZap
        {
            energyCosts[currentSlot] = Mathf.RoundToInt(energyCosts[currentSlot] * (1f - GameManager.instance.GetRelicValue(57) * 0.01f));
        }
        if (GameManager.instance.runSettings.currentRelics.Contains(58) && skillID >= 0) //relic ReRoar
        {
            energyCosts[currentSlot] = Mathf.RoundToInt(energyCosts[currentSlot] * (1f - GameManager.instance.GetRelicValue(58) * 0.01f));
        }
        if (GameManager.instance.runSettings.currentRelics.Contains(59)) //relic ReRevive
        {
            energyCosts[currentSlot] = Mathf.RoundToInt(energyCosts[currentSlot] * (1f - GameManager.instance.GetRelicValue(59) * 0.01f));
        }
        if (GameManager.instance.runSettings.currentRelics.Contains(252)) // relic MagicShell
        {
            energyCosts[currentSlot] = Mathf.RoundToInt(energyCosts[currentSlot] * (1f - GameManager.instance.GetRelicValue(252) * 0.01f));
        }
        if (GameManager.instance.runSettings.currentRelics.Contains(219)) // relic SwordFish
        {
            energyCosts[currentSlot] = Mathf.RoundToInt(energyCosts[currentSlot] * (1f + GameManager.instance.GetRelicValue(219) * 0.01f));
        }

        // Relic 62 takes a flat amount off costs above 1. Neither it nor the percent relics can
        // push the cost below 1.
        if (GameManager.instance.runSettings.currentRelics.Contains(62) && energyCosts[currentSlot] > 1)
        {
            energyCosts[currentSlot] -= Mathf.RoundToInt(GameManager.instance.GetRelicValue(62));
            if (energyCosts[currentSlot] < 1)
            {
                energyCosts[currentSlot] = 1;
            }
        }
        if (energyCosts[currentSlot] < 1)
            energyCosts[currentSlot] = 1;

        // Every slot starts the run with 1 second of cooldown left. Update sets the fill from
        // this, for example 0.1 for a 10 second cooldown.
        coolDownHolders[currentSlot] = 1f;

        energyCostTexts[currentSlot].text = energyCosts[currentSlot].ToString();

        // Relic 254 replaces the cooldown with its own value. This runs after the cost text is set
        // and overrides the outfit cooldowns and relic 233.
        if (GameManager.instance.runSettings.currentRelics.Contains(254))
        {
            coolDowns[currentSlot] = GameManager.instance.GetRelicValue(254);
        }
    }

    /// <summary>
    /// Spawns 4 zombies, plus relic 107's value, plus extraUpgrades[0] for the zombie outfit,
    /// spread out over time. With relic 109, each dead enemy within 3 units of the player also
    /// becomes a zombie at once, and its body is removed.
    /// </summary>
    public void SpawnZombies()
    {
        int zombieNum = 4;

        if (GameManager.instance.runSettings.currentRelics.Contains(107))
        {
            zombieNum += Mathf.RoundToInt(GameManager.instance.GetRelicValue(107));
        }

        if (GameManager.instance.runSettings.selectedOutfitNum == 0)
        {
            zombieNum += GameManager.instance.runSettings.extraUpgrades[0];
        }

        StartCoroutine(SpawnZombiesInum(zombieNum));

        if (GameManager.instance.runSettings.currentRelics.Contains(109))
        {
            for (int i = 0; i < GameManager.instance.enemyListDead.Count; i++)
            {
                if (GameManager.instance.enemyListDead[i] != null)
                {
                    if (Vector3.Distance(GameManager.instance.enemyListDead[i].transform.position, playerAttack.transform.position) < 3)
                    {
                        SpawnZombie(GameManager.instance.enemyListDead[i].transform.position, false);

                        EnemyBase enemy = GameManager.instance.enemyListDead[i];
                        GameManager.instance.enemyListDead.Remove(enemy);
                        Destroy(enemy.gameObject);
                        // Remove shifts later entries down one place, so the index steps back to
                        // check the entry that moved into it.
                        i--;

                        GameManager.instance.procketRelics.RelicProcked(109, 2f);
                    }
                }

            }
        }

    }

    /// <summary>
    /// Creates one zombie. isZombieClone changes only the first instance's material. With relic
    /// 108, value minus one extra zombies are stacked above it 0.5 units apart. For example, value
    /// 3 adds two at +0.5 and +1.0. Each call counts one spawn stat, and the zombie outfit counts
    /// one more.
    /// </summary>
    public void SpawnZombie(Vector3 position, bool isZombieClone)
    {
        GameObject newZombie = Instantiate(zombie, position, Quaternion.identity);

        if (isZombieClone)
        {
            newZombie.GetComponent<SpriteRenderer>().material = zombieCloneMaterial;
        }

        if (GameManager.instance.runSettings.currentRelics.Contains(108))
        {

            int extraZombieNum = Mathf.RoundToInt(GameManager.instance.GetRelicValue(108)) - 1;

            for (int i = 0; i < extraZombieNum; i++)
            {
                Instantiate(zombie, position + Vector3.up * 0.5f * (i + 1), Quaternion.identity);
            }
        }

        GameManager.instance.statCounter.StatChange(49, 1);

        if (GameManager.instance.runSettings.selectedOutfitNum == 0)
        {
            GameManager.instance.statCounter.StatChange(43, 1);
        }
    }

    /// <summary>
    /// Waits 0.25 seconds, then spawns one zombie per interval. Each runs through SpawnZombie, so
    /// relic 108 extras apply to every one.
    /// </summary>
    IEnumerator SpawnZombiesInum(int zombieNum, float spawningSpeed = 0.1f)
    {
        yield return new WaitForSeconds(0.25f);

        for (int i = 0; i < zombieNum; i++)
        {
            SpawnZombie(GetSpawnLocation(), false);
            yield return new WaitForSeconds(spawningSpeed);
        }
    }

    /// <summary>
    /// Picks random whole offsets from -3 to 3 on each axis, since integer Random.Range excludes
    /// its maximum, and snaps to the nearest A* node. It retries while that node is not walkable.
    /// It also stops when the node is the one nearest the player, whether or not that node is
    /// walkable.
    /// </summary>
    Vector3 GetSpawnLocation()
    {
        int offsetX = Random.Range(-3, 4);
        int offsetY = Random.Range(-3, 4);

        NNInfo nearestNode = AstarPath.active.GetNearest((playerAttack.transform.position + new Vector3(offsetX, offsetY)));

        while ((!nearestNode.node.Walkable) && (nearestNode.node != AstarPath.active.GetNearest(playerAttack.transform.position).node))
        {
            offsetX = Random.Range(-3, 4);
            offsetY = Random.Range(-3, 4);
            nearestNode = AstarPath.active.GetNearest((playerAttack.transform.position + new Vector3(offsetX, offsetY)));
        }

        return (Vector3)nearestNode.node.position;
    }


    void ZapStart()
    {
        playerAttack.UseZap();
    }

    public void SpawnLightningLine(Vector3 collisionNormal, Vector3 collisionPoint)
    {
        StartCoroutine(LightningLine(collisionNormal, collisionPoint));
    }

    /// <summary>
    /// Casts from the player along the normal to the first wall. It places one aftershock every 3
    /// units from the collision point, one per 0.1 seconds. For example, a wall 10 units away gives
    /// floor(10 / 3) = 3 aftershocks. A missed ray has distance 0 and gives none.
    /// </summary>
    IEnumerator LightningLine(Vector3 collisionNormal, Vector3 collisionPoint)
    {
        RaycastHit2D hit2D = Physics2D.Raycast(playerAttack.transform.position, collisionNormal, Mathf.Infinity, GameManager.instance.skills.wallLayer);

        float maxDistance = hit2D.distance;

        float distance = 3f;
        int maxProjectiles = Mathf.FloorToInt(maxDistance / distance);

        for (int i = 0; i < maxProjectiles; i++)
        {
            Instantiate(playerAttack.chainLightningAfterShock, collisionPoint + (collisionNormal * (distance * (i + 1))), Quaternion.identity);
            yield return new WaitForSeconds(0.1f);
        }

    }

    /// <summary>
    /// The delay lets the explosion appear after the skill animation starts, at the player's
    /// position at that moment.
    /// </summary>
    public void FearExplosion(float delay = 0.15f)
    {
        StartCoroutine(FearExplosionInum(delay));
    }

    IEnumerator FearExplosionInum(float delay)
    {
        yield return new WaitForSeconds(delay);
        GameObject newFearExp = Instantiate(fearExplosionPrefab, playerAttack.transform.position, Quaternion.identity);
    }

    /// <summary>
    /// Turns on the soul heart icons that Update swaps between affordable and unaffordable sprites.
    /// </summary>
    void CorruptedOutfitStart()
    {
        isCorruptedOutfit = true;
        for (int i = 0; i < soulHeartImages.Length; i++)
        {
            soulHeartImages[i].enabled = true;
        }
    }

    void RollingAttackStart()
    {
        playerAttack.RollingAttack();
    }

    /// <summary>
    /// Starts the fireball rings. Relic 95 grants invincibility for its value. Relic 98 with outfit
    /// 1 also fires eight lightning lines.
    /// </summary>
    void SplitShotPowerStart()
    {
        playerAttack.UseSkill(true);
        CircleFireballs(playerAttack.transform.position);

        if (GameManager.instance.runSettings.currentRelics.Contains(95)) //MarchingBand
        {
            GameManager.instance.playerHealth.TriggerInvincibility(GameManager.instance.GetRelicValue(95));
            GameManager.instance.procketRelics.RelicProcked(95, 2f);
        }

        if (GameManager.instance.runSettings.currentRelics.Contains(98) && GameManager.instance.CheckOutfitId(1))//White Flash
        {
            for (int i = 0; i < 8; i++)
            {
                // Rotating Vector3.right about the down axis gives a direction in the XZ plane.
                // Moving z into y turns it into a 2D direction, 45 degrees apart for each i.
                Vector3 chainDirection = Quaternion.AngleAxis(45f * i, Vector3.down) * Vector3.right;

                chainDirection = new Vector3(chainDirection.x, chainDirection.z);

                // This start offset steps 90 degrees, so lines i and i + 4 start from the same
                // point one unit from the player.
                SpawnLightningLine(chainDirection, playerAttack.transform.position + (Quaternion.AngleAxis(90f * i, Vector3.down) * Vector3.right).normalized);
            }
            GameManager.instance.procketRelics.RelicProcked(98, 2f);
        }
    }

    public void CircleFireballs(Vector3 spawnPosition)
    {
        StartCoroutine(CircleFireballAttack(spawnPosition));
    }

    /// <summary>
    /// After 0.3 seconds, fires rings of projectiles from the given position. The base is 16
    /// projectiles in one ring. Relic 93 adds a percent: value 50 adds 8, giving 24. Relics 94 and
    /// 97 add rings. Gem upgrade (1, 3) adds two rings, doubles the count and halves the gap
    /// between rings.
    /// </summary>
    IEnumerator CircleFireballAttack(Vector3 spawnPosition)
    {
        yield return new WaitForSeconds(0.3f);
        audioSource.PlayOneShot(splitAttackSound);
        FindObjectOfType<RipplePostProcessor>().RippleEffect(playerAttack.transform.position, 25f, 0.85f);

        int maxProjectiles = 16;
        if (GameManager.instance.runSettings.currentRelics.Contains(93))//Kaleidoscope
        {
            maxProjectiles += Mathf.RoundToInt(maxProjectiles * GameManager.instance.GetRelicValue(93) * 0.01f);
        }

        int maxCicles = 1;
        if (GameManager.instance.runSettings.currentRelics.Contains(94))//Snake
        {
            maxCicles += Mathf.RoundToInt(GameManager.instance.GetRelicValue(94));
        }
        if (GameManager.instance.runSettings.currentRelics.Contains(97))//Crystal
        {
            maxCicles += Mathf.RoundToInt(GameManager.instance.GetRelicValue(97));
        }

        if (GameManager.instance.CheckGemGemUpgrade(1, 3))
        {
            maxCicles += 2;
            maxProjectiles *= 2;
        }


        for (int i = 0; i < maxCicles; i++)
        {

            for (int j = 0; j < maxProjectiles; j++)
            {
                // 360 / maxProjectiles is integer division. With 16, each step is 22 degrees, and
                // the last projectile is at 352.
                Vector3 direction = Quaternion.AngleAxis((360 / maxProjectiles) * (j + 1), Vector3.down) * Vector3.right;
                direction = new Vector3(direction.x, direction.z).normalized;

                ShootPower2Fireball(spawnPosition + direction * 0.25f, direction);
            }
            if (GameManager.instance.CheckGemGemUpgrade(1, 3))
            {
                yield return new WaitForSeconds(0.2f);
            }
            else
            {
                yield return new WaitForSeconds(0.4f);
            }
        }
    }

    /// <summary>
    /// Projectile speed is 5, or 7.5 with gem upgrade (1, 2).
    /// </summary>
    public void ShootPower2Fireball(Vector3 position, Vector3 direction)
    {
        Pooler.instance.CrystalPlayerProjectile(position, direction.normalized * 5 * (GameManager.instance.CheckGemGemUpgrade(1, 2) ? 1.5f : 1f));
    }


    /// <summary>
    /// With NinjaStars, the player is stopped, hidden with a transparent color and flagged as
    /// dodging and airborne. SwordsStrike later moves the player along the swords and restores
    /// these states. Otherwise the normal skill animation plays.
    /// </summary>
    void SwordsStrikeStart()
    {
        if (GameManager.instance.CheckGemGemUpgrade(2, 3))//NinjaStars
        {
            playerAttack.body2D.velocity = Vector3.zero;
            playerAttack.myAnim.SetInteger("ActionNum", -5);
            playerAttack.canMove = false;
            playerAttack.isDodging = true;
            playerAttack.isHeroLandingInTheAir = true;
            GameManager.instance.playerHealth.sprite.color = new Color32(0, 0, 0, 0);
        }
        else
        {
            playerAttack.UseSkill(true);
        }
        StartCoroutine(SwordsStrike());
    }

    IEnumerator SwordsStrike()
    {
        Vector3 direction;
        if (GameManager.instance.saveLoad.mouseAimEnabled && GameManager.instance.playerInput.currentControlScheme == "Keyboard&Mouse")
        {
            direction = playerAttack.GetMouseDirection();
        }
        else
        {
            direction = playerAttack.movDirection;
        }
        // Scaling up and then clamping gives any nonzero aim a length of exactly 1.2. So swords
        // land 2.5 × 1.2 = 3 units apart. A zero direction stays zero.
        direction *= 1000000;
        direction = Vector3.ClampMagnitude(direction, 1.2f);

        yield return new WaitForSeconds(0.15f);
        audioSource.PlayOneShot(splitAttackSound);
        int maxProjectiles = 3;
        float distance = 2.5f;

        if (GameManager.instance.runSettings.currentRelics.Contains(131))//spear
        {
            maxProjectiles += Mathf.RoundToInt(GameManager.instance.GetRelicValue(131));
        }

        Vector3 startPosition = playerAttack.transform.position + Vector3.down * 0.75f;

        RaycastHit2D hit2D = Physics2D.Raycast(startPosition, direction, Mathf.Infinity, wallLayer);

        // The count uses 2.5 per sword and keeps 1.75 clear of the wall. For example, a wall 10
        // units away gives floor(8.25 / 2.5) = 3 swords. At least one sword always spawns.
        float maxDistance = hit2D.distance - distance * 0.7f;

        int maxProjectilesWithChecks = Mathf.FloorToInt(maxDistance / distance);

        if (maxProjectiles > maxProjectilesWithChecks)
            maxProjectiles = maxProjectilesWithChecks;

        if (maxProjectiles <= 0)
            maxProjectiles = 1;

        for (int i = 0; i < maxProjectiles; i++)
        {
            SpawnSword(startPosition + (direction * (distance * (i + 1))), true);

            if (GameManager.instance.CheckGemGemUpgrade(2, 3))//NinjaStars
            {
                // The player jumps to each sword. The travel factor is capped at maxDistance and
                // shifted against the facing given by localScale.x.
                playerAttack.transform.position = startPosition + (direction * Mathf.Min((distance * (i + 1)),maxDistance)) + new Vector3(0.75f * -playerAttack.transform.localScale.x, 0.625f, 0f);
            }

            if (GameManager.instance.runSettings.currentRelics.Contains(134))//halberd
            {
                // Halberd mirrors each sword behind the player at the same distance.
                SpawnSword(startPosition - (direction * (distance * (i + 1))), true);
            }

            if (GameManager.instance.CheckGemGemUpgrade(2, 1))//ForkSpread
            {
                // ForkSpread rotates the aim 90 degrees about z and adds swords on both sides at
                // each step.
                Vector3 splitSword = Quaternion.Euler(0, 0, 90f) * direction;

                SpawnSword(startPosition + (splitSword * (distance * (i + 1))), true);
                SpawnSword(startPosition - (splitSword * (distance * (i + 1))), true);
            }

            yield return new WaitForSeconds(0.125f);
        }

        // CrossBlades waits 1 second, then repeats the swords from the farthest back to the
        // nearest.
        if (GameManager.instance.CheckGemGemUpgrade(2, 0))//CrossBlades
        {
            yield return new WaitForSeconds(1f);
            for (int i = maxProjectiles; i > 0; i--)
            {
                SpawnSword(startPosition + (direction * (distance * i)), true);
                yield return new WaitForSeconds(0.125f);
            }
        }

        // The NinjaStars ending shows the player again, plays the landing animation, and frees
        // movement after 0.5 seconds.
        if (GameManager.instance.CheckGemGemUpgrade(2, 3))//NinjaStars
        {
            yield return new WaitForSeconds(0.25f);

            GameManager.instance.playerHealth.sprite.color = Color.white;
            FindObjectOfType<RipplePostProcessor>().RippleEffect(transform.position, 40, 0.5f);
            playerAttack.myAnim.SetInteger("ActionNum", -6);
            playerAttack.body2D.velocity = Vector3.zero;
            playerAttack.canMove = false;
            playerAttack.isDodging = true;

            yield return new WaitForSeconds(0.5f);
            playerAttack.myAnim.SetInteger("ActionNum", 0);
            playerAttack.canMove = true;
            playerAttack.isDodging = false;
            playerAttack.isHeroLandingInTheAir = false;
        }
    }

    /// <summary>
    /// With randomizeAngle, each sword is tilted by a random angle between -10 and 10 degrees about
    /// the z axis.
    /// </summary>
    public void SpawnSword(Vector3 position, bool randomizeAngle)
    {
        Vector3 forwardOffset = Vector3.zero;

        GameObject newSwordHit = Instantiate(swordHit, position + forwardOffset, Quaternion.identity);

        if (randomizeAngle)
        {
            newSwordHit.transform.rotation = Quaternion.AngleAxis(Random.Range(-10f, 10f), new Vector3(0f, 0f, 1f));
        }
    }

    void HeroLandingStart()
    {
        // Resets the sword use counter before the landing attack starts.
        playerAttack.swordUseNumber = 0;
        playerAttack.HeroLandingAttack();
    }

    /// <summary>
    /// Places relic 52's value in random props in a ring 2 units around the player. The angles use
    /// integer division, so 3 props sit at 120, 240 and 360 degrees.
    /// </summary>
    void SpawnBoxesWoodenShield()
    {
        if (GameManager.instance.runSettings.currentRelics.Contains(52))//WoodenShield
        {
            int shieldParts = Mathf.RoundToInt(GameManager.instance.GetRelicValue(52));

            for (int i = 0; i < shieldParts; i++)
            {
                float shieldAngle = 360 / shieldParts * (i + 1);
                GameObject shieldBox = Instantiate(GameManager.instance.allPropsNoTables[Random.Range(0, GameManager.instance.allPropsNoTables.Length)], GameManager.instance.playerAttack.transform.position, Quaternion.identity);

                Vector3 forward = Quaternion.AngleAxis(shieldAngle, Vector3.down) * Vector3.right;
                forward = new Vector3(forward.x, forward.z, 0f);

                shieldBox.transform.position += forward.normalized * 2f;

            }
        }
    }
}
