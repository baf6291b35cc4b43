/*
 * Drives the player's combat every frame: it reads aim and button input, runs a three-step melee
 * combo, dodge rolls, a steerable rolling skill, a zap dash and a two-phase landing slam, and
 * turns energy into ranged attack waves. Update is the entry point. It gates everything on
 * canMove, pause and decision state, then starts coroutines whose flags (attackState, isDodging,
 * isRolling, isHeroLandingInTheAir, canMove) block or allow later input. Almost every effect is
 * changed by numbered relics read from GameManager.instance.runSettings, with GetRelicValue
 * supplying the amount. Every energy change goes through ChangeEnergyAmount, which clamps the
 * value, updates the slider target and text, and writes it back to runSettings.currentEnergy,
 * where EnergySliderUiStart reads it again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;

public class PlayerAttack : MonoBehaviour
{
    public Rigidbody2D body2D;
    public Animator myAnim;
    public PlayerMovement movement;
    /// <summary>
    /// Melee hitbox. It is switched off for empowered shots and placed by UpdateFlashPosition, and
    /// attack waves spawn from its position.
    /// </summary>
    public GameObject damageCollider;
    /// <summary>
    /// True only while StunPlayerInum is waiting out a stun.
    /// </summary>
    public bool playerStunned;
    /// <summary>
    /// Seconds left in the lockout after an attack press. Update counts it down and refuses new
    /// attacks and facing updates until it reaches zero.
    /// </summary>
    float attackDuration;

    /// <summary>
    /// Combo step. 0 starts Attack1, while 1 and 2 chain into Attack2 and Attack3. Attack3 sets 3,
    /// which matches no branch in Update. Each attack resets it to 0 when its window ends, and
    /// CancelAttacking or a stun resets it early.
    /// </summary>
    public int attackState;
    /// <summary>
    /// General busy flag, set by rolls, skill casts, zaps and the landing slam. While it is true,
    /// Update starts no attacks and no new dodge roll.
    /// </summary>
    public bool isDodging;

    public Slider powerSlider;
    public GameObject directionArrow;
    public Skills skills;

    public PlayerDamage playerDamage;
    public PlayerDamage rollSkillPlayerDamage;

    [Space(10)]
    [Header("Attack Wave Power Up")]
    public int remainingEnergy;
    public GameObject attackWaveForPowerUp;
    public RectTransform energySlider;
    /// <summary>
    /// Set on every accepted attack press. The attack coroutines fire a wave only while it is true.
    /// </summary>
    bool empoweredAttack;

    /// <summary>
    /// Target anchored y of the energy fill, on a 0–37 scale in proportion to remainingEnergy /
    /// maxEnergy. UpdateAttackWavePosition eases the fill toward it.
    /// </summary>
    float energyPositionHolder;
    public Text energyText;

    [Space(10)]
    [Header("Outfit stuff")]
    public GameObject chainLightning;

    public GameObject chainLightningAfterShock;

    [Header("4# POWER")]
    public GameObject groundBoom;

    [Header("RELIC STUFF")]
    int attackCounter;
    /// <summary>
    /// Set by every dodge roll. It is cleared by the first attack wave that uses it under relic
    /// 164.
    /// </summary>
    bool hasDodgeRolled;
    public GameObject woodenShieldPrefab;
    PlayerInput playerInput;
    public CircleCollider2D zapWallBounce;
    /// <summary>
    /// EnergySliderUiStart rebuilds this from 20 at Start, so the serialized value is replaced.
    /// </summary>
    public int maxEnergy = 20;
    /// <summary>
    /// Registers early so other components can reach it through GameManager.instance. The null
    /// check covers a manager that does not exist yet.
    /// </summary>
    void Awake()
    {
        if (GameManager.instance)
        {
            GameManager.instance.playerAttack = this;
        }
    }
    /// <summary>
    /// Start assumes GameManager.instance exists and caches its PlayerInput. It also sets up the
    /// energy UI before the first Update, which reads energySlider every frame. Relic 3 scales the
    /// melee collider by its value in percent, so a value of 25 gives a scale of 1.25.
    /// </summary>
    void Start()
    {
        GameManager.instance.playerAttack = this;
        playerInput = GameManager.instance.playerInput;
        skills = FindObjectOfType<Skills>();
        EnergySliderUiStart();
        if (GameManager.instance.runSettings.currentRelics.Contains(3))
        {
            float attackScale = 1 + (GameManager.instance.GetRelicValue(3) * 0.01f);
            damageCollider.transform.localScale = new Vector3(attackScale, attackScale, 1);
        }
        if (GameManager.instance.runSettings.currentRelics.Contains(171))
        {
            StartCoroutine(SpawnShileds());
        }
    }
    /// <summary>
    /// Spreads the relic 171 shields over about three seconds. With 3 shields one appears each
    /// second; with 6, one every half second. A value that rounds to zero spawns nothing.
    /// </summary>
    IEnumerator SpawnShileds()
    {
        int numOfShields = Mathf.RoundToInt(GameManager.instance.GetRelicValue(171));
        for (int i = 0; i < numOfShields; i++)
        {
            Instantiate(woodenShieldPrefab, transform.position, Quaternion.identity);
            yield return new WaitForSeconds(3f / numOfShields);
        }
    }

    /// <summary>
    /// Builds maxEnergy from a base of 20, plus the rounded values of relics 18 and 29, plus
    /// runSettings.extraMaxEnergy. It then finds the fill and text by object name and loads the
    /// stored energy. Example: relic 18 at 5 and extra 2 give 27; with 9 stored, the fill target is
    /// 9/27 × 37 ≈ 12.3 and the text reads "9/27". Both objects must be active in the scene,
    /// because GameObject.Find does not return inactive objects.
    /// </summary>
    public void EnergySliderUiStart()
    {
        maxEnergy = 20;
        if (
            GameManager.instance.runSettings.currentRelics.Contains(18)
        )
        {
            maxEnergy += Mathf.RoundToInt(GameManager.instance.GetRelicValue(18));
        }
        if (
            GameManager.instance.runSettings.currentRelics.Contains(29)
        )
        {
            maxEnergy += Mathf.RoundToInt(GameManager.instance.GetRelicValue(29));
        }
        maxEnergy += GameManager.instance.runSettings.extraMaxEnergy;
        energySlider = GameObject.Find("AttackWaveSliderFill").GetComponent<RectTransform>();
        energyText = GameObject.Find("AttackWaveText").GetComponent<Text>();
        remainingEnergy = GameManager.instance.runSettings.currentEnergy;
        energyPositionHolder = ((float)remainingEnergy / (float)maxEnergy) * 37;
        energyText.text = remainingEnergy.ToString() + "/" + maxEnergy.ToString();
    }
    /// <summary>
    /// Last aim direction, kept normalized. It changes only while Move is pressed or mouse aim
    /// applies, so letting go of the stick keeps the previous aim.
    /// </summary>
    public Vector3 movDirection = Vector3.right;
    /// <summary>
    /// Cleared by stuns, skill casts, the rolling and landing skills, and StopMovement. While it is
    /// false, Update does nothing beyond easing the energy fill.
    /// </summary>
    public bool canMove = true;
    void Update()
    {
        // Runs before the early return so the energy fill keeps easing while paused or locked.
        UpdateAttackWavePosition();

        if (!canMove || GameManager.instance.gameIsPaused || GameManager.instance.isMakingDecision)
        {
            return;
        }
        // Mouse aim counts only while the "Keyboard&Mouse" scheme is active, and the cursor is
        // shown only in that case.
        if (GameManager.instance.saveLoad.mouseAimEnabled && GameManager.instance.playerInput.currentControlScheme == "Keyboard&Mouse")
        {
            Cursor.visible = true;
        }
        else
        {
            Cursor.visible = false;
        }
        //directions
        if (playerInput.actions["Move"].IsPressed())
        {
            // Move input takes priority over the mouse, so a held direction overrides mouse aim.
            movDirection = playerInput.actions["Move"].ReadValue<Vector2>().normalized;
        }
        else if (GameManager.instance.saveLoad.mouseAimEnabled && GameManager.instance.playerInput.currentControlScheme == "Keyboard&Mouse")
        {
            movDirection = GetMouseDirection().normalized;
        }
        // With weak or no stick input (magnitude 0.35 or less), the sprite faces the stored aim
        // and the look-up animation follows the sign of its y. During the attack lockout, rolls
        // and the landing phase, facing is left alone.
        if (attackDuration <= 0 && !isDodging && !isHeroLandingInTheAir)
        {
            if (playerInput.actions["Move"].ReadValue<Vector2>().magnitude <= 0.35f) //aims up on low input
            {
                myAnim.SetBool("IsLookingUp", movDirection.y > 0 ? true : false);
                UpdateLocalScale();
            }
        }

        if (attackDuration > 0)
        {
            attackDuration -= Time.deltaTime;
        }

        //attacks
        if (playerInput.actions["Attack"].WasPerformedThisFrame() || playerInput.actions["Shoot"].WasPerformedThisFrame())
        {
            if (attackDuration <= 0 && !isDodging && !isHeroLandingInTheAir)
            {
                // An accepted press blocks further presses for 0.25 seconds and stops the player's
                // current movement.
                attackDuration = 0.25f;
                body2D.velocity = Vector3.zero;

                // The counter advances and resets at the relic 145 threshold whether or not that
                // relic is held; holding it only adds the extra wave. With a value of 3, every
                // third accepted press shoots a free wave whose attack number is attackState + 1.
                attackCounter++;
                if (attackCounter >= Mathf.RoundToInt(GameManager.instance.GetRelicValue(145)))
                {
                    attackCounter = 0;
                    if (GameManager.instance.runSettings.currentRelics.Contains(145))
                        {
                        Vector3 direction = GameManager.instance.saveLoad.mouseAimEnabled && GameManager.instance.playerInput.currentControlScheme == "Keyboard&Mouse" ? GetMouseDirection() : movDirection;
                        StartCoroutine(ShootAttackWaveIenum(direction, false, attackState + 1));
                        GameManager.instance.procketRelics.RelicProcked(145, 2);
                    }
                }

                // Shoot makes the attack empowered only when at least one energy is left. The
                // melee collider is then hidden, so the swing itself deals no contact damage.
                if (playerInput.actions["Shoot"].WasPerformedThisFrame() && remainingEnergy > 0)
                {
                    empoweredAttack = true;
                    damageCollider.SetActive(false);
                }
                else
                {
                    empoweredAttack = false;
                    damageCollider.SetActive(true);
                }
                // Under relic 157, an empowered press adds damage ID 18 to the melee hit and costs
                // one energy directly; a normal press removes that ID.
                if (
                    GameManager.instance.runSettings.currentRelics.Contains(157)
                )
                {
                    if (empoweredAttack)
                    {
                        playerDamage.damageID.Add(18);
                        ChangeEnergyAmount(-1);
                    }
                    else
                    {
                        playerDamage.damageID.Remove(18);
                    }
                }
                // With relic 145 or 157 held, every press goes back to a plain melee swing, so the
                // combo coroutines' own waves never fire.
                if (
                    GameManager.instance.runSettings.currentRelics.Contains(145)
                    || GameManager.instance.runSettings.currentRelics.Contains(157)
                )
                {
                    empoweredAttack = false;
                    damageCollider.SetActive(true);
                }
                // Each step stops the previous one by name before starting the next, so a quick
                // press cuts off the earlier swing's tail. These coroutines must be started by
                // name for CancelAttacking to be able to stop them.
                if (attackState == 0)
                {
                    StartCoroutine("Attack1");
                }
                else if (attackState == 1)
                {
                    StopCoroutine("Attack1");
                    StartCoroutine("Attack2");
                }
                else if (attackState == 2)
                {
                    StopCoroutine("Attack2");
                    StartCoroutine("Attack3");
                }
            }
        }

        // A dodge roll can start during the attack lockout, because DodgeRoll cancels the combo
        // itself.
        if (playerInput.actions["Dodgeroll"].WasPerformedThisFrame() && !isDodging && !isHeroLandingInTheAir)
        {
            StartCoroutine("DodgeRoll");
        }
    }

    /// <summary>
    /// Two-phase roll. For 0.3 seconds it moves at 1.5 × moveSpeed, then for 0.4 seconds at about
    /// 0.83 × moveSpeed, re-aimed by blending the current heading with movDirection. Frost reduces
    /// both speeds by up to 90 percent: moveSpeed 6 and frost 0.5 give 9 − 4.05 = 4.95 for the
    /// first phase. Relic 163 may drop a bomb at the start, and relic 170 may grant two seconds of
    /// invincibility at the end.
    /// </summary>
    IEnumerator DodgeRoll()
    {
        GameManager.instance.statCounter.StatChange(56, 1);
        isDodging = true;
        hasDodgeRolled = true;
        float moveSpeedmod = (movement.moveSpeed * 1.5f) - (movement.moveSpeed * 1.5f * GameManager.instance.playerHealth.currentFrost * 0.9f);
        body2D.velocity = movDirection * moveSpeedmod;
        UpdateLocalScale();
        CancelAttacking();
        if (GameManager.instance.runSettings.currentRelics.Contains(163))
        {
            if (Random.Range(0f, 100f) < GameManager.instance.GetRelicValue(163))
            {
                Instantiate(GameManager.instance.playerBomb, transform.position, Quaternion.identity);
                GameManager.instance.procketRelics.RelicProcked(163, 2);
            }
        }

        myAnim.SetInteger("ActionNum", 5);
        yield return new WaitForSeconds(0.3f);
        moveSpeedmod = (movement.moveSpeed * 0.8333333f) - (movement.moveSpeed * 0.8333333f * GameManager.instance.playerHealth.currentFrost * 0.9f);
        body2D.velocity = (body2D.velocity.normalized * 1.01f + (Vector2)movDirection).normalized * moveSpeedmod;
        yield return new WaitForSeconds(0.4f);
        // A player who died during the roll keeps the death animation state.
        if (!GameManager.instance.playerHealth.isDead)
        {
            myAnim.SetInteger("ActionNum", 0);
        }
        body2D.velocity = Vector3.zero;
        isDodging = false;
        if (GameManager.instance.runSettings.currentRelics.Contains(170)
            )
        {
            if (Random.Range(0f, 100f) < GameManager.instance.GetRelicValue(170))
            {
                GameManager.instance.playerHealth.TriggerInvincibility(2);
                GameManager.instance.procketRelics.RelicProcked(170, 2);
            }
        }
    }

    /// <summary>
    /// Stops only coroutines started by name, which is how Update starts the attacks. Resetting
    /// attackState makes the next press begin at Attack1.
    /// </summary>
    public void CancelAttacking()
    {
        StopCoroutine("Attack1");
        StopCoroutine("Attack2");
        StopCoroutine("Attack3");
        attackState = 0;
    }
    /// <summary>
    /// First combo step. It replaces any combo damage ID with 11 and aims the collider. After 0.05
    /// seconds it fires an empowered wave if energy covers GetRangedAttackCost. It then lunges for
    /// 0.1 seconds at 6 units per second, less frost, and holds a 0.5-second window in which
    /// attackState 1 lets the next press chain into Attack2.
    /// </summary>
    IEnumerator Attack1()
    {
        playerDamage.damageID.Remove(11);
        playerDamage.damageID.Remove(12);
        playerDamage.damageID.Remove(13);
        playerDamage.damageID.Add(11);
        UpdateFlashPosition();
        // The aim is captured once here, so the lunge and the wave keep the aim from the moment of
        // the press.
        Vector3 movDirectionHolder = GameManager.instance.saveLoad.mouseAimEnabled && GameManager.instance.playerInput.currentControlScheme == "Keyboard&Mouse" ? GetMouseDirection() : movDirection;
        attackState = 1;
        myAnim.SetInteger("ActionNum", 2);
        yield return new WaitForSeconds(0.05f);
        int energyCost = GetRangedAttackCost();
        float moveSpeedmod;
        if (remainingEnergy >= energyCost)
        {
            if (empoweredAttack)
            {
                StartCoroutine(ShootAttackWaveIenum(movDirectionHolder, true, 1));
            }
        }
        moveSpeedmod = (6 - 6 * GameManager.instance.playerHealth.currentFrost * 0.9f);
        body2D.velocity = movDirectionHolder * moveSpeedmod;
        yield return new WaitForSeconds(0.1f);
        body2D.velocity = Vector3.zero;
        yield return new WaitForSeconds(0.5f);
        attackState = 0;
        // The idle animation is not restored while the player is dead or rolling, so those states
        // keep their own animation.
        if (!GameManager.instance.playerHealth.isDead)
        {
            if (!isRolling)
            {
                myAnim.SetInteger("ActionNum", 0);
            }
        }
    }
    /// <summary>
    /// Second step. It uses the same timing as Attack1, with damage ID 12, attack number 2 for the
    /// wave and a 12-units-per-second lunge. During its window attackState stays at 2, so a press
    /// chains into Attack3.
    /// </summary>
    IEnumerator Attack2()
    {
        playerDamage.damageID.Remove(11);
        playerDamage.damageID.Add(12);
        UpdateFlashPosition();
        Vector3 movDirectionHolder = GameManager.instance.saveLoad.mouseAimEnabled && GameManager.instance.playerInput.currentControlScheme == "Keyboard&Mouse" ? GetMouseDirection() : movDirection;
        attackState = 2;
        myAnim.SetInteger("ActionNum", 3);
        yield return new WaitForSeconds(0.05f);
        int energyCost = GetRangedAttackCost();
        if (remainingEnergy >= energyCost)
        {
            if (empoweredAttack)
            {
                StartCoroutine(ShootAttackWaveIenum(movDirectionHolder, true, 2));
            }
        }
        float moveSpeedmod = (12 - 12 * GameManager.instance.playerHealth.currentFrost * 0.9f);
        body2D.velocity = movDirectionHolder * moveSpeedmod;
        yield return new WaitForSeconds(0.1f);
        body2D.velocity = Vector3.zero;
        yield return new WaitForSeconds(0.5f);
        attackState = 0;
        if (!GameManager.instance.playerHealth.isDead)
        {
            if (!isRolling)
            {
                myAnim.SetInteger("ActionNum", 0);
            }
        }
    }
    /// <summary>
    /// Finisher with damage ID 13 and a 14-units-per-second lunge. Its recovery lasts 0.15 seconds
    /// and it ends on ActionNum 1 instead of 0. Relic 75 fires a row of projectiles set
    /// perpendicular to the aim and centered on the collider, 1.5 units apart: a value of 3 gives
    /// offsets of -1.5, 0 and 1.5, each moving at 5 units per second along the aim.
    /// </summary>
    IEnumerator Attack3()
    {
        playerDamage.damageID.Remove(12);
        playerDamage.damageID.Add(13);
        UpdateFlashPosition();
        Vector3 movDirectionHolder = GameManager.instance.saveLoad.mouseAimEnabled && GameManager.instance.playerInput.currentControlScheme == "Keyboard&Mouse" ? GetMouseDirection() : movDirection;
        if (GameManager.instance.runSettings.currentRelics.Contains(75))
        {
            int relicValue = Mathf.RoundToInt(GameManager.instance.GetRelicValue(75));
            for (int i = 0; i < relicValue; i++)
            {
                Pooler.instance.EventPlayerProjectile(damageCollider.transform.position + Quaternion.Euler(0, 0, -90)
                    * movDirectionHolder * (-0.75f * (relicValue - 1) + (i * 1.5f)),
                    movDirectionHolder * 5);
            }
            GameManager.instance.procketRelics.RelicProcked(75, 2);
        }
        GameManager.instance.statCounter.StatChange(21, 1);
        attackState = 3;
        myAnim.SetInteger("ActionNum", 4);
        yield return new WaitForSeconds(0.05f);
        int energyCost = GetRangedAttackCost();
        if (remainingEnergy >= energyCost)
        {
            if (empoweredAttack)
            {
                StartCoroutine(ShootAttackWaveIenum(movDirectionHolder, true, 3));
            }
        }
        float moveSpeedmod = (14 - 14 * GameManager.instance.playerHealth.currentFrost * 0.9f);
        body2D.velocity = movDirectionHolder * moveSpeedmod;
        yield return new WaitForSeconds(0.1f);
        body2D.velocity = Vector3.zero;
        yield return new WaitForSeconds(0.15f);
        attackState = 0;
        if (!GameManager.instance.playerHealth.isDead)
        {
            if (!isRolling)
            {
                myAnim.SetInteger("ActionNum", 1);
            }
        }
    }
    /// <summary>
    /// Estimated cost the combo uses to decide whether a wave may fire. It starts at 1, is doubled
    /// by relic 48 and again by relic 167, and adds relic 220's value. Relic 62's value is
    /// subtracted only while the cost is larger than it. Example: 48 and 167 give 4; relic 62 at 2
    /// lowers it to 2, but at 5 the cost stays 4. ShootAttackWave works out the cost it actually
    /// charges separately.
    /// </summary>
    int GetRangedAttackCost()
    {
        int energyCost = 1;
        if (GameManager.instance.runSettings.currentRelics.Contains(48))
        {
            energyCost *= 2;
        }
        if (GameManager.instance.runSettings.currentRelics.Contains(167))
        {
            energyCost *= 2;
        }
        if (GameManager.instance.runSettings.currentRelics.Contains(220))
        {
            energyCost += Mathf.RoundToInt(GameManager.instance.GetRelicValue(220));
        }
        if (GameManager.instance.runSettings.currentRelics.Contains(62))
        {
            if (energyCost > Mathf.RoundToInt(GameManager.instance.GetRelicValue(62)))
            {
                energyCost -= Mathf.RoundToInt(GameManager.instance.GetRelicValue(62));
            }
        }
        return energyCost;
    }

    /// <summary>
    /// Turns the mouse position into world space with the main camera, drops z by casting to
    /// Vector2, and returns the unit vector from the player to the cursor.
    /// </summary>
    public Vector2 GetMouseDirection()
    {
        Vector2 direction = Camera.main.ScreenToWorldPoint(UnityEngine.InputSystem.Mouse.current.position.ReadValue());
        direction -= (Vector2)transform.position;
        direction = direction.normalized;
        return direction;
    }

    /// <summary>
    /// Refreshes the aim just before a swing, then puts the melee collider one unit from the player
    /// along it. The x offset uses the absolute value because the player's localScale.x already
    /// mirrors the child when facing left.
    /// </summary>
    void UpdateFlashPosition()
    {
        if (GameManager.instance.saveLoad.mouseAimEnabled && GameManager.instance.playerInput.currentControlScheme == "Keyboard&Mouse")
        {
            movDirection = GetMouseDirection();
        }
        else if (playerInput.actions["Move"].WasPerformedThisFrame())
        {
            movDirection = playerInput.actions["Move"].ReadValue<Vector2>().normalized;
        }
        UpdateLocalScale();
        damageCollider.transform.localPosition = new Vector3(Mathf.Abs(movDirection.x), movDirection.y, 0);
        // The z angle reuses the pitch of a look rotation toward the aim. It is negated only when
        // the aim points right (or exactly up or down) and the player is not mirrored.
        Quaternion lookRotation = Quaternion.LookRotation(movDirection);
        if (movDirection.x > 0 || Mathf.Abs(movDirection.y) == 1)
        {
            if (transform.localScale.x != -1)
            {
                damageCollider.transform.eulerAngles = new Vector3(0, 0, -lookRotation.eulerAngles.x);
                return;
            }
        }
        damageCollider.transform.eulerAngles = new Vector3(0, 0, lookRotation.eulerAngles.x);
    }
    /// <summary>
    /// An x of zero leaves facing unchanged, so aiming straight up or down keeps the last side.
    /// </summary>
    void UpdateLocalScale()
    {
        if (movDirection.x > 0)
        {
            transform.localScale = new Vector3(1, 1, 1);
        }
        else if (movDirection.x < 0)
        {
            transform.localScale = new Vector3(-1, 1, 1);
        }
    }
    /// <summary>
    /// Stops every coroutine on this component, including any combo, roll or stun, and leaves
    /// canMove false; nothing in this method turns it back on. With runStairsAnim, the player faces
    /// right and plays ActionNum 6.
    /// </summary>
    public void StopMovement(bool runStairsAnim)
    {
        StopAllCoroutines();
        canMove = false;
        body2D.velocity = Vector3.zero;
        if (runStairsAnim)
        {
            myAnim.SetInteger("ActionNum", 6);
            transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Cancels the combo and applies skill-use relic effects. With triggerAnim, it also restarts
    /// the 0.4-second cast lock by name, so a second cast starts the lock over instead of running
    /// two at once.
    /// </summary>
    public void UseSkill(bool triggerAnim)
    {
        CancelAttacking();
        UseSkillEffects();
        if (triggerAnim)
        {
            StopCoroutine("UseSkillInum");
            StartCoroutine("UseSkillInum");
        }
    }
    void UseSkillEffects()
    {
        if (GameManager.instance.runSettings.currentRelics.Contains(43))
        {
            GameManager.instance.playerHealth.TriggerInvincibility(2);
            GameManager.instance.procketRelics.RelicProcked(43, 2);
        }
    }
    /// <summary>
    /// If the player dies during the cast, canMove and isDodging stay as set here.
    /// </summary>
    IEnumerator UseSkillInum()
    {
        canMove = false;
        isDodging = true;
        body2D.velocity = Vector3.zero;
        myAnim.SetInteger("ActionNum", -1);
        yield return new WaitForSeconds(0.4f);
        if (!GameManager.instance.playerHealth.isDead)
        {
            myAnim.SetInteger("ActionNum", 0);
            canMove = true;
            isDodging = false;
        }
    }


    /// <summary>
    /// Moves the energy fill 10 percent of the remaining distance each frame. At 60 frames per
    /// second, about 90 percent of a jump is covered in roughly 22 frames.
    /// </summary>
    void UpdateAttackWavePosition()
    {
        if (energyPositionHolder != energySlider.anchoredPosition.y)
        {
            energySlider.anchoredPosition = Vector2.Lerp(energySlider.anchoredPosition, (new Vector2(0, energyPositionHolder)), 0.1f);
        }
    }

    /// <summary>
    /// Fires one wave, spending energy when useEnergy is true, plus any extra patterns. Under relic
    /// 48 it then repeats both every 0.25 seconds, for free, until the relic value is reached: a
    /// value of 3 gives the first wave and two follow-ups. Extra patterns run before the main wave,
    /// so relic 200 sees the energy from before this shot's cost.
    /// </summary>
    public IEnumerator ShootAttackWaveIenum(Vector3 direction, bool useEnergy, int attackNum)
    {
        AdditionalRangedAttacks(direction, false, attackNum);
        ShootAttackWave(direction, useEnergy);
        if (GameManager.instance.runSettings.currentRelics.Contains(48))
        {
            for (int i = 1; i < GameManager.instance.GetRelicValue(48); i++)
            {
                yield return new WaitForSeconds(0.25f);
                AdditionalRangedAttacks(direction, false, attackNum);
                ShootAttackWave(direction, false);
            }
        }
    }

    /// <summary>
    /// Adds fan and ring patterns around the aim. Relic 148 applies only to attack number 3. Its
    /// count is forced odd (4 becomes 3), and waves go out 40 degrees apart with the center one
    /// skipped, since the main wave covers it. A count of 5 shoots at -80, -40, +40 and +80
    /// degrees.
    /// </summary>
    void AdditionalRangedAttacks(Vector3 direction, bool useEnergy, int attackNum)
    {
        if (GameManager.instance.runSettings.currentRelics.Contains(148) && attackNum == 3)
        {
            int numOfPoj = Mathf.RoundToInt(GameManager.instance.GetRelicValue(148));
            if (numOfPoj % 2 != 1)
            {
                numOfPoj--;
            }
            Vector3 dir = direction;
            float counterAngle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            counterAngle -= ((numOfPoj - 1) / 2) * 40;
            for (int i = 0; i < numOfPoj; i++)
            {

                if (i != ((numOfPoj - 1) / 2))
                {
                    float angle = counterAngle * Mathf.Deg2Rad;
                    dir = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0);
                    ShootAttackWave(dir, false);
                }
                counterAngle += 40;
            }
            GameManager.instance.procketRelics.RelicProcked(148, 2);
        }
        // Relic 200 fires only when the stored energy is exactly 10. It adds count − 1 waves
        // spaced 360 / count degrees apart (integer division), which completes a ring with the
        // main wave. A count of 4 adds waves at +90, +180 and +270 degrees.
        if (GameManager.instance.runSettings.currentRelics.Contains(200))
        {
            if (GameManager.instance.runSettings.currentEnergy == 10)
            {
                Vector3 dir = direction;
                float angle = Mathf.Atan2(dir.y, dir.x);
                int numOfPoj = Mathf.RoundToInt(GameManager.instance.GetRelicValue(200));
                for (int i = 1; i < numOfPoj; i++)
                {
                    angle *= Mathf.Rad2Deg;
                    angle += (360 / numOfPoj);
                    angle *= Mathf.Deg2Rad;
                    dir = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0);
                    ShootAttackWave(dir, false);
                }
                GameManager.instance.procketRelics.RelicProcked(200, 2);
            }
        }
    }

    /// <summary>
    /// Works out the energy charged for one wave, charges it only when useEnergy is true, then
    /// spawns the wave. The cost starts at 1, doubles for relics 48 and 167, and adds relic 220's
    /// value. Relic 62 then subtracts its value when the cost is above 1, with a floor of 1. Relic
    /// 82 makes the shot free when at least its value of enemies are alive.
    /// </summary>
    void ShootAttackWave(Vector3 direction, bool useEnergy)
    {
        int energyCost = 1;
        if (GameManager.instance.runSettings.currentRelics.Contains(48))
        {
            energyCost *= 2;
        }
        if (GameManager.instance.runSettings.currentRelics.Contains(167))
        {
            energyCost *= 2;
        }
        if (GameManager.instance.runSettings.currentRelics.Contains(220))
        {
            energyCost += Mathf.RoundToInt(GameManager.instance.GetRelicValue(220));
        }
        if (GameManager.instance.runSettings.currentRelics.Contains(62))
        {
            if (energyCost > 1)
            {
                energyCost -= Mathf.RoundToInt(GameManager.instance.GetRelicValue(62));
                if (energyCost < 1)
                {
                    energyCost = 1;
                }
            }
        }
        if (GameManager.instance.runSettings.currentRelics.Contains(82))
        {
            if (GameManager.instance.enemyListAlive.Count >= Mathf.RoundToInt(GameManager.instance.GetRelicValue(82)))
            {
                energyCost = 0;
                GameManager.instance.procketRelics.RelicProcked(82, 2);
            }
        }
        if (useEnergy)
        {
            ChangeEnergyAmount(-energyCost);
        }

        // Relic 83 refunds energy on one shot in ten. attacksShot climbs from 0 to 9, and the
        // tenth shot resets it and grants the relic value. The counter is kept in runSettings.
        if (
            GameManager.instance.runSettings.currentRelics.Contains(83)
        )
        {
            if (GameManager.instance.runSettings.attacksShot >= 9)
            {
                GameManager.instance.runSettings.attacksShot = 0;
                ChangeEnergyAmount(Mathf.RoundToInt(GameManager.instance.GetRelicValue(83)));
                GameManager.instance.procketRelics.RelicProcked(83, 2);
            }
            else
            {
                GameManager.instance.runSettings.attacksShot++;
            }
        }


        // Relic 17 gives its value in percent chance to return one energy. That energy still
        // passes through ChangeEnergyAmount's gain bonuses.
        if (
            GameManager.instance.runSettings.currentRelics.Contains(17)
        )
        {
            if (Random.Range(0f, 100f) < GameManager.instance.GetRelicValue(17))
            {
                ChangeEnergyAmount(1);
                GameManager.instance.procketRelics.RelicProcked(17, 2);
            }
        }
        GameManager.instance.statCounter.StatChange(22, 1);
        // The wave spawns at the melee collider with the collider's rotation, flies at 12 units
        // per second along the flattened aim, and points its up axis along it.
        GameObject attack = Instantiate(attackWaveForPowerUp, damageCollider.transform.position, damageCollider.transform.rotation);
        direction = new Vector3(direction.x, direction.y, 0).normalized;
        attack.GetComponent<Rigidbody2D>().velocity = direction * 12;
        attack.transform.up = direction.normalized;

        // Relic 164 enlarges only the first wave after a dodge roll, by its value in percent.
        if (GameManager.instance.runSettings.currentRelics.Contains(164) && hasDodgeRolled)
        {
            hasDodgeRolled = false;
            attack.transform.localScale *= 1 + (GameManager.instance.GetRelicValue(164) * 0.01f);
            GameManager.instance.procketRelics.RelicProcked(164, 2);
        }
    }


    /// <summary>
    /// The single path for every energy change. Gains are boosted in order: relic 60 adds its
    /// value, relic 104 may double, and relic 202 multiplies. So a gain of 1, with relic 60 at 1, a
    /// doubling and relic 202 at 2, becomes 8. The result is then clamped, counted in statistics,
    /// may trigger relic 56, and is copied to the fill target, the text and
    /// runSettings.currentEnergy.
    /// </summary>
    public void ChangeEnergyAmount(int energyAmount)
    {
        int remainingEnergyHolder = remainingEnergy;

        if (
            GameManager.instance.runSettings.currentRelics.Contains(60)
            && energyAmount > 0
        )
        {
            energyAmount += Mathf.RoundToInt(GameManager.instance.GetRelicValue(60));
            GameManager.instance.procketRelics.RelicProcked(60, 2);
        }
        if (
            GameManager.instance.runSettings.currentRelics.Contains(104)
            && energyAmount > 0
        )
        {
            if (Random.Range(0f, 100f) < GameManager.instance.GetRelicValue(104))
            {
                energyAmount *= 2;
                GameManager.instance.procketRelics.RelicProcked(104, 2);
            }
        }

        if (GameManager.instance.runSettings.currentRelics.Contains(202))
        {
            if (energyAmount > 0)
            {
                energyAmount *= Mathf.RoundToInt(GameManager.instance.GetRelicValue(202));
            }
        }

        remainingEnergy += energyAmount;

        // Spending is recorded in statistic 51, and also in 46 for outfit 1. On Steam builds the
        // achievement unlocks once the lifetime counter reaches 1000.
        if (energyAmount < 0)
        {
            GameManager.instance.statCounter.StatChange(51, Mathf.Abs(energyAmount));
            if (GameManager.instance.runSettings.selectedOutfitNum == 1)
            {
                GameManager.instance.statCounter.StatChange(46, Mathf.Abs(energyAmount));
            }
            if (GameManager.instance.isSteamBuild)
            {
                if (GameManager.instance.saveLoad.allStatsCounter[51] >= 1000)
                {
                    GameManager.instance.steamIntegration.UnlockAchievement("ACH_Spend1000Energy");
                }
            }
        }
        // With outfit 2, each full bar of overflow is traded for a HealthChange call and the
        // remainder is kept. Example: max 20, holding 18 and gaining 25 gives 43, so two calls are
        // made and 3 energy is left. Other outfits simply cap at maxEnergy.
        if (remainingEnergy >= maxEnergy)
        {
            if (GameManager.instance.runSettings.selectedOutfitNum == 2)
            {
                while (remainingEnergy >= maxEnergy)
                {
                    remainingEnergy -= maxEnergy;
                    GameManager.instance.runSettings.currentEnergy = remainingEnergy;
                    GameManager.instance.playerHealth.HealthChange(0, 1, 0);
                }
            }
            else
            {
                remainingEnergy = maxEnergy;
            }
        }
        if (remainingEnergy < 0)
        {
            remainingEnergy = 0;
        }

        // Counts only the energy actually gained after clamping, so a gain at a full bar records
        // nothing.
        int energyDelta = remainingEnergy - remainingEnergyHolder;
        if (energyDelta > 0)
        {
            GameManager.instance.statCounter.StatChange(17, energyDelta);
        }

        // Relic 56 fires when a single spend is larger than its value: a value of 2 needs a spend
        // of 3 or more. It scans the alive list from index 1 onward for enemies within 6 units,
        // picks one at random, and chains lightning from it regardless of the cooldown.
        if (GameManager.instance.runSettings.currentRelics.Contains(56))
        {
            if (energyAmount < -Mathf.RoundToInt(GameManager.instance.GetRelicValue(56)))
            {
                if (GameManager.instance.enemyListAlive.Count > 0)
                {
                    List<EnemyBase> nearbyEnemies = new List<EnemyBase>();
                    for (int i = 1; i < GameManager.instance.enemyListAlive.Count; i++)
                    {
                        if (Vector3.Distance(transform.position, GameManager.instance.enemyListAlive[i].transform.position) < 6)
                        {
                            nearbyEnemies.Add(GameManager.instance.enemyListAlive[i]);
                        }
                    }
                    if (nearbyEnemies.Count > 0)
                    {
                        EnemyBase targetEnemyBase = nearbyEnemies[(Random.Range(0, nearbyEnemies.Count))];
                        SpawnChainLightning(targetEnemyBase.transform.position, targetEnemyBase, true);
                        GameManager.instance.procketRelics.RelicProcked(56, 2);
                    }
                }
            }
        }

        energyPositionHolder = ((float)remainingEnergy / (float)maxEnergy) * 37;
        energyText.text = remainingEnergy.ToString() + "/" + maxEnergy.ToString();
        GameManager.instance.runSettings.currentEnergy = remainingEnergy;
    }

    /// <summary>
    /// Enters the rolling skill. It slows time to 0.1, locks normal control, marks the player as
    /// rolling and dodging, stops every running coroutine, and hands over to RollingAttackEnum.
    /// </summary>
    public void RollingAttack()
    {
        GameManager.instance.TimeScaleControl(0.1f);
        canMove = false;
        isRolling = true;
        isDodging = true;
        body2D.velocity = Vector3.zero;
        myAnim.SetInteger("ActionNum", -2);
        StopAllCoroutines();
        StartCoroutine(RollingAttackEnum());
        GameManager.instance.musicManager.ChangeSnapShot(4, 0.5f);
    }

    /// <summary>
    /// Starts with an aiming phase: an arrow shows the direction until Attack is pressed or the
    /// one-second timer runs out, and the loop also keeps going while the game is paused. Then
    /// comes the roll: time returns to normal and the player moves at a fixed speed, steering
    /// slowly toward current input for five seconds. Relics and gem upgrades add projectiles and
    /// helpers and change speed, turning and duration. When the roll ends, the player is stunned
    /// for one second unless relic 87 is held.
    /// </summary>
    IEnumerator RollingAttackEnum()
    {
        directionArrow.SetActive(true);
        GameManager.instance.skillCOnfirmButton.target = gameObject;
        GameManager.instance.skillCOnfirmButton.gameObject.SetActive(true);
        FindObjectOfType<RipplePostProcessor>().RippleEffect(transform.position, 8f, 0.975f);
        Vector3 direction = movDirection;
        // The arrow's x is multiplied by the player's facing to cancel the parent's mirroring.
        // Vector3.Angle has no sign, so the angle is negated for rightward aims to turn the arrow
        // clockwise.
        directionArrow.transform.localPosition = new Vector3(direction.x * transform.localScale.x, direction.y, 0);
        float angle = Vector3.Angle(Vector3.up, direction);
        if (direction.x > 0)
        {
            angle *= -1;
        }
        directionArrow.transform.eulerAngles = new Vector3(0, 0, angle);
        yield return new WaitForSeconds(0.1f);
        float confirmTimer = 1;
        while (!playerInput.actions["Attack"].WasPerformedThisFrame() && confirmTimer > 0 || GameManager.instance.gameIsPaused)
        {
            if (GameManager.instance.saveLoad.mouseAimEnabled && GameManager.instance.playerInput.currentControlScheme == "Keyboard&Mouse")
            {
                direction = GetMouseDirection();
            }
            else if (playerInput.actions["Move"].WasPerformedThisFrame())
            {
                direction = playerInput.actions["Move"].ReadValue<Vector2>().normalized;
            }
            directionArrow.transform.localPosition = new Vector3(direction.x * transform.localScale.x, direction.y, 0);
            angle = Vector3.Angle(Vector3.up, direction);
            if (direction.x > 0)
            {
                angle *= -1;
            }
            directionArrow.transform.eulerAngles = new Vector3(0, 0, angle);
            // The timer runs only while time is not frozen, so a zero time scale does not use up
            // the confirm window. Time.deltaTime is scaled, so under a reduced time scale the one
            // second takes longer in real time.
            if (Time.timeScale > 0)
            {
                confirmTimer -= Time.deltaTime;
            }
            yield return new WaitForEndOfFrame();
        }
        directionArrow.SetActive(false);
        GameManager.instance.skillCOnfirmButton.gameObject.SetActive(false);
        GameManager.instance.musicManager.ChangeSnapShot(1, 0.2f);
        GameManager.instance.TimeScaleControl(1);
        FindObjectOfType<RipplePostProcessor>().RippleEffect(transform.position, 40f, 0.5f);

        myAnim.SetInteger("ActionNum", -3);
        body2D.velocity = direction * 10;
        // Relic 89 fires a free ring of n waves, stepping 360 / n degrees from the aim n times, so
        // the last wave lands on the aim itself. A count of 4 covers +90, +180, +270 and +360
        // degrees.
        if (GameManager.instance.runSettings.currentRelics.Contains(89))
        {
            Vector3 dir = direction;
            float angle1 = Mathf.Atan2(dir.y, dir.x);
            int numOfPoj = Mathf.RoundToInt(GameManager.instance.GetRelicValue(89));
            for (int i = 0; i < numOfPoj; i++)
            {
                angle1 *= Mathf.Rad2Deg;
                angle1 += (360f / numOfPoj);
                angle1 *= Mathf.Deg2Rad;
                dir = new Vector3(Mathf.Cos(angle1), Mathf.Sin(angle1), 0);
                ShootAttackWave(dir, false);
            }
            GameManager.instance.procketRelics.RelicProcked(89, 2);
        }
        // Relic 92 depends on the outfit. Outfit 0 leaves zombies behind every 0.65 seconds;
        // outfit 2 adds damage ID 9 to the roll's damage, once only.
        if (
            GameManager.instance.runSettings.currentRelics.Contains(92)
            && GameManager.instance.CheckOutfitId(0)
        )
        {
            StartCoroutine(SpawnZombiesBehind());
        }
        // CheckGemGemUpgrade(0, 1) adds side fireballs, (0, 2) drops swords, and (0, 3) sets the
        // ActionNum3 flag, which is cleared when the roll ends.
        if (GameManager.instance.CheckGemGemUpgrade(0, 1))
        {
            StartCoroutine(ShootProjectilesWhileRolling());
        }
        if (GameManager.instance.CheckGemGemUpgrade(0, 2))
        {
            StartCoroutine(SpawnSwordsWhileRolling());
        }
        if (GameManager.instance.CheckGemGemUpgrade(0, 3))
        {
            myAnim.SetInteger("ActionNum3", 1);
        }
        if (
            GameManager.instance.runSettings.currentRelics.Contains(92)
            && GameManager.instance.CheckOutfitId(2)
        )
        {
            if (!rollSkillPlayerDamage.damageID.Contains(9))
            {
                rollSkillPlayerDamage.damageID.Add(9);
            }
        }

        // Relic 90 lengthens the five seconds by its value in percent, so 20 gives 6 seconds.
        // Relic 91 raises speed by its value in percent and turning by twice that; relic 88 then
        // multiplies turning by its value over 100.
        float duration = 5;
        if (GameManager.instance.runSettings.currentRelics.Contains(90))
        {
            duration += duration * GameManager.instance.GetRelicValue(90) * 0.01f;
        }
        powerSlider.gameObject.SetActive(true);
        powerSlider.maxValue = duration;
        powerSlider.value = duration;
        float turningSpeed = 0.5f;
        float rollingSpeed = 10f ;
        if (GameManager.instance.runSettings.currentRelics.Contains(91))
        {
            rollingSpeed += rollingSpeed * GameManager.instance.GetRelicValue(91) * 0.01f;
            turningSpeed += turningSpeed * GameManager.instance.GetRelicValue(91) * 0.02f;
        }
        if (GameManager.instance.runSettings.currentRelics.Contains(88))
        {
            turningSpeed *= GameManager.instance.GetRelicValue(88) / 100;
        }
        while (duration > 0)
        {
            if (GameManager.instance.saveLoad.mouseAimEnabled && GameManager.instance.playerInput.currentControlScheme == "Keyboard&Mouse")
            {
                direction = GetMouseDirection();
            }
            else
            {
                direction = (Vector3)playerInput.actions["Move"].ReadValue<Vector2>().normalized;
            }
            // Each frame, velocity moves toward the input direction times 10 by deltaTime ×
            // turningSpeed; at 60 fps and 0.5 that is under 1 percent per frame. The tiny random
            // jitter keeps velocity from being exactly zero. Scaling it by 10,000,000 before
            // ClampMagnitude sets its length to rollingSpeed, so the speed stays constant whatever
            // the input.
            body2D.velocity = Vector3.Lerp(body2D.velocity, direction * 10, Time.deltaTime * turningSpeed);
            body2D.velocity += new Vector2(Random.Range(-0.01f, 0.01f), Random.Range(-0.01f, 0.01f));

            body2D.velocity = Vector3.ClampMagnitude(body2D.velocity * 10000000, rollingSpeed);
            if (body2D.velocity.normalized.x > 0)
            {
                transform.localScale = new Vector3(1, 1, 1);
            }
            else
            {
                transform.localScale = new Vector3(-1, 1, 1);
            }
            if (body2D.velocity.normalized.y > 0.1f)
            {
                myAnim.SetBool("IsLookingUp", true);
            }
            else
            {
                myAnim.SetBool("IsLookingUp", false);
            }
            yield return new WaitForEndOfFrame();
            duration -= Time.deltaTime;
            // The slider moves in steps of 1/14 of a second.
            powerSlider.value = Mathf.Round(duration*14)/14;
        }
        myAnim.SetInteger("ActionNum3", 0);
        isRolling = false;
        isDodging = false;
        powerSlider.gameObject.SetActive(false);


        if (GameManager.instance.runSettings.currentRelics.Contains(87))
        {
            body2D.velocity = Vector3.zero;
            canMove = true;
            myAnim.SetInteger("ActionNum", 0);
            GameManager.instance.procketRelics.RelicProcked(87, 2);
        }
        else
        {
            StunPlayer(1);
        }

    }
    /// <summary>
    /// These helper loops run until isRolling becomes false, or until a StopAllCoroutines call on
    /// this component ends them.
    /// </summary>
    IEnumerator SpawnZombiesBehind()
    {
        while (isRolling)
        {
            skills.SpawnZombie(transform.position, false);
            GameManager.instance.procketRelics.RelicProcked(92, 2);
            yield return new WaitForSeconds(0.65f);
        }
    }
    IEnumerator ShootProjectilesWhileRolling()
    {
        yield return new WaitForSeconds(0.1f);
        while (isRolling)
        {
            // Fireballs go out on both sides, perpendicular to the current roll heading, starting
            // one unit from the player, every 0.25 seconds.
            Vector3 dir = Quaternion.Euler(0, 0, -90) * (Vector3)body2D.velocity.normalized;
            skills.ShootPower2Fireball(transform.position + dir, dir);
            skills.ShootPower2Fireball(transform.position - dir, -dir);
            yield return new WaitForSeconds(0.25f);
        }
    }
    IEnumerator SpawnSwordsWhileRolling()
    {
        yield return new WaitForSeconds(0.1f);
        while (isRolling)
        {
            skills.SpawnSword(transform.position, true);
            yield return new WaitForSeconds(0.5f);
        }
    }
    public bool isRolling;
    /// <summary>
    /// Stopping all coroutines first ends any combo, roll, zap or landing in progress without
    /// running their own cleanup. The stun coroutine then sets the state it needs and gives back
    /// control after duration seconds.
    /// </summary>
    public void StunPlayer(float duration)
    {
        StopAllCoroutines();
        StartCoroutine(StunPlayerInum(duration));
    }
    IEnumerator StunPlayerInum(float duration)
    {
        canMove = false;
        isDodging = false;
        playerStunned = true;
        attackState = 0;
        myAnim.SetInteger("ActionNum", 11);
        body2D.velocity = Vector3.zero;
        yield return new WaitForSeconds(duration);
        canMove = true;
        playerStunned = false;
        myAnim.SetInteger("ActionNum", 0);
    }
    public void UseZap()
    {
        StartCoroutine(ZapInum());
    }
    /// <summary>
    /// Dashes along the aim at 30 units per second. With relic 101, the dash lasts while "Ability
    /// 1" is held and drains one energy every energyConsumptionRate seconds of physics time.
    /// Because the timer starts at -0.5, the first drain comes at 0.83 seconds, and the dash keeps
    /// going through that first half second even with no energy. Otherwise the dash lasts a fixed
    /// 0.5 seconds. Outfit 1 upgrades and relic 102 lengthen both the drain interval and the fixed
    /// duration. Statistic 45 records time × speed.
    /// </summary>
    IEnumerator ZapInum()
    {
        myAnim.SetInteger("ActionNum", -4);
        isDodging = true;
        float speed = 30;
        Vector3 direction = GameManager.instance.saveLoad.mouseAimEnabled && GameManager.instance.playerInput.currentControlScheme == "Keyboard&Mouse" ? GetMouseDirection() : movDirection;
        body2D.velocity = direction * speed;
        CancelAttacking();

        if (GameManager.instance.runSettings.currentRelics.Contains(100))
        {
            StartCoroutine("ZapAfterShock");
        }
        if (GameManager.instance.runSettings.currentRelics.Contains(101))
        {
            float overAllTimer = 0;
            float timer = -0.5f;
            float energyConsumptionRate = 0.33f;
            if (GameManager.instance.runSettings.selectedOutfitNum == 1)
            {
                energyConsumptionRate += GameManager.instance.runSettings.extraUpgrades[0] * 0.066f;
            }
            if (GameManager.instance.runSettings.currentRelics.Contains(102))
            {
                energyConsumptionRate += energyConsumptionRate * GameManager.instance.GetRelicValue(102) * 0.01f;
            }
            while (playerInput.actions["Ability 1"].IsPressed() && (GameManager.instance.runSettings.currentEnergy > 0 || timer < 0))
            {

                yield return new WaitForFixedUpdate();

                timer += Time.fixedDeltaTime;
                overAllTimer += Time.fixedDeltaTime;
                if (timer >= energyConsumptionRate)
                {
                    timer = 0;
                    ChangeEnergyAmount(-1);
                }
            }
            GameManager.instance.statCounter.StatChange(45, Mathf.RoundToInt(overAllTimer * speed));
        }
        else
        {
            float timer = 0.5f;
            if (GameManager.instance.runSettings.selectedOutfitNum == 1)
            {
                timer += GameManager.instance.runSettings.extraUpgrades[0] * 0.1f;
            }
            if (GameManager.instance.runSettings.currentRelics.Contains(102))
            {
                timer += timer * (GameManager.instance.GetRelicValue(102) * 0.01f);
            }
            yield return new WaitForSeconds(timer);
            GameManager.instance.statCounter.StatChange(45, Mathf.RoundToInt(timer * speed));
        }

        // Stopping ZapAfterShock by name ends the spawning loop but not the ZapAfterShockDelay
        // coroutines already waiting, so aftershocks keep appearing for one second after the dash.
        StopCoroutine("ZapAfterShock");
        myAnim.SetInteger("ActionNum", 0);
        body2D.velocity = Vector3.zero;
        isDodging = false;
    }
    /// <summary>
    /// Every 0.1 seconds it records the current position and spawns an aftershock there one second
    /// later, tracing the dash path.
    /// </summary>
    IEnumerator ZapAfterShock()
    {

        while (true)
        {
            StartCoroutine(ZapAfterShockDelay(transform.position));
            yield return new WaitForSeconds(0.1f);
        }
    }
    IEnumerator ZapAfterShockDelay(Vector3 position)
    {
        yield return new WaitForSeconds(1);
        Instantiate(chainLightningAfterShock, position, Quaternion.identity);
    }


    bool chainLightningOnCooldown;
    /// <summary>
    /// Lightning starts only when the flag is clear or the caller ignores it. The flag stays set
    /// for 0.1 seconds after each spawn.
    /// </summary>
    public void SpawnChainLightning(Vector3 spawnPosition, EnemyBase enemyBase, bool ignoreCooldown)
    {
        if (!chainLightningOnCooldown || ignoreCooldown)
        {
            StartCoroutine(ChainLightningInum(spawnPosition, enemyBase));
        }
    }
    /// <summary>
    /// Checks a copy of the alive list, without the target, for at least one other enemy within 6
    /// units of enemyBase. If there is none, nothing spawns and the cooldown flag is left alone.
    /// The spawned ChainLightning gets enemyBase as its first enemy.
    /// </summary>
    public IEnumerator ChainLightningInum(Vector3 spawnPosition, EnemyBase enemyBase)
    {
        List<EnemyBase> targetAﬀayStorage;
        targetAﬀayStorage = new List<EnemyBase>(GameManager.instance.enemyListAlive);
        targetAﬀayStorage.Remove(enemyBase);
        bool validTarget = false;
        for (int i = 0; i < targetAﬀayStorage.Count; i++)
        {
            if (Vector3.Distance(targetAﬀayStorage[i].transform.position, enemyBase.transform.position) < 6)
            {
                validTarget = true;
                break;
            }
        }
        if (validTarget)
        {
            chainLightningOnCooldown = true;
            GameObject lightning = Instantiate(chainLightning, spawnPosition, Quaternion.identity);
            lightning.GetComponent<ChainLightning>().firstEnemy = enemyBase;
            yield return new WaitForSeconds(0.1f);
            chainLightningOnCooldown = false;
        }
    }

    /// <summary>
    /// True from HeroLandingAttack until the slam recovers. While it is set, Update blocks attacks,
    /// dodges and facing changes, and the air helpers keep looping.
    /// </summary>
    public bool isHeroLandingInTheAir;
    /// <summary>
    /// Counts repeat landings for CheckGemGemUpgrade(3, 0). Only a value of 0 allows the extra
    /// landing, and nothing in this class resets it.
    /// </summary>
    public int swordUseNumber;
    /// <summary>
    /// Starts the two-phase landing. It cancels the combo and applies skill relic effects without
    /// the cast animation, disables skills, stops every coroutine, and starts
    /// HeroLandingAttackIEnum.
    /// </summary>
    public void HeroLandingAttack()
    {
        UseSkill(false);
        skills.canUseSkill = false;
        canMove = false;
        isDodging = true;
        isHeroLandingInTheAir = true;
        body2D.velocity = Vector3.zero;
        myAnim.SetInteger("ActionNum", -5);
        StopAllCoroutines();
        StartCoroutine(HeroLandingAttackIEnum());
    }
    IEnumerator DropSwordsWhileInTheAir()
    {
        while (isHeroLandingInTheAir)
        {
            skills.SpawnSword(transform.position, true);
            yield return new WaitForSeconds(0.5f);
        }
    }
    /// <summary>
    /// Drops one orbital strike on a random walkable point every 0.05 seconds while the player is
    /// in the air.
    /// </summary>
    IEnumerator OrbitalStrikesWhileInTheAir()
    {
        while (isHeroLandingInTheAir)
        {
            for (int i = 0; i < 1; i++)
            {
                Instantiate(skills.playerOrbitalStrike, GameManager.instance.GetRandomWalkableSMALL(), Quaternion.identity);
            }
            yield return new WaitForSeconds(0.05f);
        }
    }
    /// <summary>
    /// After 0.25 seconds the player can move freely for up to three seconds, with the confirm
    /// button shown, until Attack is pressed; facing follows horizontal velocity. Then comes the
    /// slam: time returns to normal, a ripple plays, ActionNum -6 runs, and control is locked for
    /// 0.5 seconds before everything is restored. moveSpeed is saved before the air phase and
    /// written back afterward, undoing any change made in between.
    /// </summary>
    IEnumerator HeroLandingAttackIEnum()
    {
        yield return new WaitForSeconds(0.25f);

        if (GameManager.instance.CheckGemGemUpgrade(3, 1))
        {
            StartCoroutine(OrbitalStrikesWhileInTheAir());
        }
        if (GameManager.instance.CheckGemGemUpgrade(3, 2))
        {
            StartCoroutine(DropSwordsWhileInTheAir());
        }

        GameManager.instance.skillCOnfirmButton.target = gameObject;
        GameManager.instance.skillCOnfirmButton.gameObject.SetActive(true);
        canMove = true;
        isDodging = false;
        float moveSpeedHolder = movement.moveSpeed;
        float confirmTimer = 3;
        // As in the rolling skill's aiming phase, the loop also continues while the game is
        // paused.
        while (!playerInput.actions["Attack"].WasPerformedThisFrame() && confirmTimer > 0 || GameManager.instance.gameIsPaused)
        {
            confirmTimer -= Time.deltaTime;
            yield return new WaitForEndOfFrame();
            if (body2D.velocity.x < 0)
            {
                transform.localScale = new Vector3(-1, 1, 1);
            }
            else if (body2D.velocity.x > 0)
            {
                transform.localScale = new Vector3(1, 1, 1);
            }
        }

        GameManager.instance.skillCOnfirmButton.gameObject.SetActive(false);
        GameManager.instance.musicManager.ChangeSnapShot(1, 0.2f);
        GameManager.instance.TimeScaleControl(1);
        FindObjectOfType<RipplePostProcessor>().RippleEffect(transform.position, 40f, 0.5f);

        myAnim.SetInteger("ActionNum", -6);
        body2D.velocity = Vector3.zero;
        canMove = false;
        isDodging = true;
        yield return new WaitForSeconds(0.5f);
        myAnim.SetInteger("ActionNum", 0);
        isHeroLandingInTheAir = false;
        movement.moveSpeed = moveSpeedHolder;
        canMove = true;
        isDodging = false;
        skills.canUseSkill = true;
        // With CheckGemGemUpgrade(3, 0), a second landing starts once. The counter then stays at
        // 1, so later landings do not repeat.
        if (
            GameManager.instance.CheckGemGemUpgrade(3, 0)
        )
        {
            if (swordUseNumber == 0)
            {
                swordUseNumber++;
                HeroLandingAttack();
            }
        }
    }
    /// <summary>
    /// Spawns the slam explosion 0.625 units below the player and 0.625 units ahead in its facing
    /// direction, tagged with damage IDs 4 and 16. Relic 136 raises its damage and relic 137 its
    /// size, each by its value in percent. Relic 138 grants invincibility for the relic value, and
    /// relic 141 adds damage ID 7 for outfit 0 or 9 for outfit 2.
    /// </summary>
    public void GroundBoomHeroLanding()
    {
        GameObject boom = Instantiate(groundBoom, transform.position + (Vector3.down) * 0.625f + (Vector3.right) * 0.625f * transform.localScale.x, Quaternion.identity);
        PlayerDamage damage = boom.GetComponentInChildren<PlayerDamage>();
        damage.damageID.Add(4);
        damage.damageID.Add(16);
        if (GameManager.instance.runSettings.currentRelics.Contains(136))
        {
            damage.damage *= 1 + (GameManager.instance.GetRelicValue(136) * 0.01f);
        }
        if (GameManager.instance.runSettings.currentRelics.Contains(137))
        {
            boom.transform.localScale *= 1 + (GameManager.instance.GetRelicValue(137) * 0.01f);
        }
        if (GameManager.instance.runSettings.currentRelics.Contains(138))
        {
            GameManager.instance.playerHealth.TriggerInvincibility(GameManager.instance.GetRelicValue(138));
            GameManager.instance.procketRelics.RelicProcked(138, 2);
        }
        if (
            GameManager.instance.runSettings.currentRelics.Contains(141) && GameManager.instance.CheckOutfitId(0)
        )
        {
            damage.damageID.Add(7);
            GameManager.instance.procketRelics.RelicProcked(141, 2);
        }
        if (
            GameManager.instance.runSettings.currentRelics.Contains(141) && GameManager.instance.CheckOutfitId(2)
        )
        {
            damage.damageID.Add(9);
            GameManager.instance.procketRelics.RelicProcked(141, 2);
        }
        // Relic 140 sends free waves in a ring spaced 360 / count degrees apart (integer
        // division); 8 gives 45-degree steps. Each direction is reversed, which turns the ring by
        // 180 degrees.
        if (GameManager.instance.runSettings.currentRelics.Contains(140))
        {
            int numOfPoj = Mathf.RoundToInt(GameManager.instance.GetRelicValue(140));
            float angle1 = 360 / numOfPoj;
            for (int i = 0; i < numOfPoj; i++)
            {
                float angle = angle1 * i * Mathf.Deg2Rad;
                Vector3 dir = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0);
                dir = -dir;
                ShootAttackWave(dir, false);
            }
            GameManager.instance.procketRelics.RelicProcked(140, 2);
        }
    }
    /// <summary>
    /// Burst variant used with the rolling skill. It spawns at the player's position at 1.3 times
    /// the prefab's scale.
    /// </summary>
    public void GroundBoomBallRolling()
    {
        GameObject boom = Instantiate(groundBoom, transform.position, Quaternion.identity);
        boom.transform.localScale *= 1.3f;
    }
}
