/*
 * Runs the shared behaviour of a 2D enemy: setup scaled by size and run relics, A* pathing toward
 * the player with rest pauses, taking hits, status effects, death rewards and revival. StartCall
 * and Move are protected virtual entry points for derived classes; Start only registers boss-type
 * enemies. Damage arrives through OnTriggerEnter2D or direct Hit calls and lowers currentHP, then
 * UpdateHpBar redraws the bar; WhiteFlash applies knockback and stagger and calls Death once HP is
 * at or below zero. Poison, burn and fear each run as a coroutine kept in a field, so a new
 * application can stop the old one, and Death clears them all. GameManager.instance is the shared
 * state throughout: relic list and values, alive and dead enemy lists, stat counters and the
 * Twitch name pools.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Pathfinding;
using TMPro;

/// <summary>
/// Unity adds the required AIPath, AIDestinationSetter and AudioSource automatically when this
/// component is attached, so the references filled in by StartCall exist.
/// </summary>
[RequireComponent (typeof(AIPath)),
RequireComponent (typeof(AIDestinationSetter)),
RequireComponent(typeof(AudioSource))]
public class EnemyBase : MonoBehaviour
{
	[Header("************** ENEMY INFO **************")]
	[Tooltip("1 = peasant \n2 = pitchforks \n3 = blacksmith \n4 = cleric \n5 = crusader \n6 = paladin \n7 = holy archer \n8 = frost warrior \n9 = frost archer \n10 = frost paladin \n11 = frost mage \n12 = goon \n13 = pistol whipper \n14 = trenchcoat \n15 = magician")]
	public int enemyTypeID;		// make sure to set this in inspector!
	/// <summary>
	/// Relic HP bonuses in StartCall and some death relics check this type; StartCall forces Heavy
	/// when scaleSize is above 1.5.
	/// </summary>
	public enum EnemyType{Melee, Ranged, Heavy, Caster, Neutral};
	public EnemyType enemyType;
	[Header("************** ATTACKING **************")]
	public bool canBeStaggered = true;
	/// <summary>
	/// Such enemies add themselves to the alive list in Start and ignore projectile triggers, so
	/// their damage has to come through direct Hit calls.
	/// </summary>
	public bool isBossOrOther;

	[Header("************** COMPONENTS **************")]
	public Animator myAnim;
	public Rigidbody2D body2D;

	/// <summary>
	/// Starts true and is cleared by StartDelay after 3 s, by WhiteFlash after a stagger ends, and
	/// by ReviveInum 1 s after revival.
	/// </summary>
	public bool isMidAttack = true;

	[Header("************** PATH FINDING **************")]
	public AIPath aiPath;
	public AIDestinationSetter destinationSetter;
	public GameObject player;
	/// <summary>
	/// Zero turns TiredMeter off entirely; otherwise it is the mean active time in seconds between
	/// rests, varied by plus or minus 20%.
	/// </summary>
	public float tiredCounter = 0f;
	public float minTiredDuration = 1f;
	public float maxTiredDuration = 4f;
	public bool isTired;

	[Header("************** HEALTH **************")]
	public float maxHP;
	public float currentHP;
	public bool isAlive;
	/// <summary>
	/// Handed to GameManager.EnemyDeadDelay when the HP bar reaches zero.
	/// </summary>
	public float deadListDelayTime;
	public string lastDamagedBy;
	public GameObject deathShadow;
	/// <summary>
	/// Tint passed to each blood splatter spawned in Death.
	/// </summary>
	public Color colorBlood = Color.white;
	public UnityEvent customDeathFunction;	// use this to call the Boss.Death function
	public UnityEvent customHitFunction;
	/// <summary>
	/// Invoked at the very top of Hit, before the alive and damage checks, so it also fires for
	/// hits that are then ignored.
	/// </summary>
	public UnityEvent customDamageHitFunction;

	[Header("************** HP BAR **************")]
	public Slider slider;
	public Image fill;
	public RectTransform rectT;
	/// <summary>
	/// Bar colours chosen by HPBarColorChange from the HP fraction and stagger state.
	/// </summary>
	private Color healthColorGreen = new Color32(42, 210, 50, 255);
	private Color healthColorBlue = new Color32(28, 211, 255, 255);
	private Color healthColorOrange = new Color32(250, 134, 24, 255);
	private Color healthColorRed = new Color32(250, 52, 24, 255);
	/// <summary>
	/// True only while ReviveInum runs; isAlive stays false until that coroutine ends.
	/// </summary>
	public bool isBeingRevived;
	public ParticleSystem reviveParticles;
	public float durationOfReviveEmmision;
	public float durationAfterReviveEmmision;

	[Header("************** AUDIO **************")]
	public AudioSource audioSource;
	public AudioClip[] deathSounds;
	public AudioClip[] bodyHitSounds;

	[Header("************** MOVEMENT **************")]
	public Vector3 bloodSpawnPosition = Vector3.zero;
	/// <summary>
	/// Multiplies the transform scale, pathing speed and maxHP in StartCall; also used to keep
	/// facing flips at the right size.
	/// </summary>
	public float scaleSize = 1f;
	public float attackDistance;
	/// <summary>
	/// Set to the player's position when the direction arrow stops, fixing the aim at that moment.
	/// </summary>
	public Vector3 target;
	/// <summary>
	/// Saved in StartCall and again at the start of each burn, and restored when a burn ends.
	/// </summary>
	private float startSpeed;

	[Header("************** SPRITE CONTROL **************")]
	public SpriteRenderer sprite;
	public Material attackFlashMaterial;
	public Material materialSolidWhite;
	public Material hitMaterial;
	/// <summary>
	/// Captured from the sprite in StartCall and put back after every flash.
	/// </summary>
	public Material materialBase;
	public bool isFlashing;
	public SpriteRenderer attackDirectionArrow;
	/// <summary>
	/// Must hold the handle of the running DirectionArrowRotation so the stop method can end it.
	/// </summary>
	public Coroutine directionArrowCoroutine;

	[Header("************** STATUS EFFECTS **************")]
	public bool isPoisoned;
	public bool isFeared;
	public bool isBurning;
	public bool isInfected;
	/// <summary>
	/// Index 0 is the infected icon, 1 the fear icon and 2 the burn icon, as set by the code below.
	/// </summary>
	public GameObject[] statusEffectIcons;
	/// <summary>
	/// Handles of running coroutines, kept so a new hit or status can stop the previous one before
	/// starting another.
	/// </summary>
	public Coroutine whiteFlash;
	public Coroutine attackCoroutine;
	public Coroutine reviveCoroutine;
	public Coroutine poisonCoroutine;
	public Coroutine fearCoroutine;
	public Coroutine burnCoroutine;

	[Header("TWITCH")]
	public TextMeshProUGUI twitchNameText;

	private Vector3 prevPosition = new Vector3();
	/// <summary>
	/// Lets the stop method skip StopCoroutine when no arrow rotation is running.
	/// </summary>
	private bool directionArrowHasStarted;
	/// <summary>
	/// Snapshot taken at the start of each Hit: whether HP was full before that hit, used by the
	/// relics that reward killing from full HP in one blow.
	/// </summary>
	private bool hadFullHP;
	/// <summary>
	/// Seconds of burn left, shared by TriggerBurn and Burned; while above zero a new burn only
	/// extends it.
	/// </summary>
	private float burnDutaion;

	/// <summary>
	/// Only boss-type enemies register here; ordinary enemies are added to the alive list in
	/// StartCall.
	/// </summary>
	void Start()
	{
		if (isBossOrOther)
			GameManager.instance.enemyListAlive.Add(this);
	}

	/// <summary>
	/// Steps run in this order: size scaling, type change, player lookup, depth jitter, relic
	/// multipliers, then currentHP, list registration, HP bar, Twitch name and the rest cycle.
	/// currentHP is copied from maxHP only after every multiplier.
	/// </summary>
	protected virtual void StartCall()
	{
		// enemy scale size

		transform.localScale = Vector3.one * scaleSize;

		// change enemy stats based on scale size
		aiPath.maxSpeed += aiPath.maxSpeed * (scaleSize - 1) * 0.5f;// adjust pathfinding speed
		// Stores speed, not maxSpeed, as the value a burn later restores.
		startSpeed = aiPath.speed;
		
		// Health grows 200× faster than size. A scaleSize of 1.1 gives maxHP × 21, and 1.5 gives
		// maxHP × 101; a scale below 1 keeps the base maxHP.
		maxHP += maxHP * Mathf.Max(scaleSize - 1, 0) * 200;						// adjust health
	
		// adjust enemy type
		if (scaleSize > 1.5f)
		{
			// Big enemies become Heavy and unstaggerable; UpdateHpBar makes them staggerable again
			// once HP drops below 35%.
			enemyType = EnemyType.Heavy;
			canBeStaggered = false;
		}
		
		// Found by object name; its transform becomes the pathing target.
		player = GameObject.Find("PlayerGround");
		audioSource = GetComponent<AudioSource>();
		destinationSetter.target = player.transform;

		// A random depth between 0 and 0.1, applied equally to the body and its shadow, gives each
		// enemy a slightly different z so they keep their relative placement.
		aiPath.zPosition = UnityEngine.Random.Range(0f, .1f);
		deathShadow.transform.position += new Vector3(0, 0, aiPath.zPosition);
		transform.position += new Vector3(0, 0, aiPath.zPosition);

		materialBase = sprite.material;
		prevPosition = transform.position;
		isAlive = true;

		// These relic multipliers compound. With base maxHP 100, relic 216 at value 20 gives 120,
		// and relic 146 at value 10 then gives 108.
		if (GameManager.instance.runSettings.currentRelics.Contains(216))
		{
			maxHP = maxHP * (1 + GameManager.instance.GetRelicValue(216) * 0.01f);							// relic mortal wounds
		}

		if (GameManager.instance.runSettings.currentRelics.Contains(221) && enemyType == EnemyType.Ranged)
		{
			maxHP = maxHP * (1 + GameManager.instance.GetRelicValue(221) * 0.01f);							// relic eye in the sky
		}

		if (GameManager.instance.runSettings.currentRelics.Contains(222) && enemyType == EnemyType.Melee)
		{
			maxHP = maxHP * (1 + GameManager.instance.GetRelicValue(222) * 0.01f);							// relic two birds with one stone
		}

		if (GameManager.instance.runSettings.currentRelics.Contains(223) && enemyType == EnemyType.Heavy)
		{
			maxHP = maxHP * (1 + GameManager.instance.GetRelicValue(223) * 0.01f);							// relic tank busters
		}

		if (GameManager.instance.runSettings.currentRelics.Contains(224) && enemyType == EnemyType.Caster)
		{
			maxHP = maxHP * (1 + GameManager.instance.GetRelicValue(224) * 0.01f);							// relic take out the trash
		}

		if (GameManager.instance.runSettings.currentRelics.Contains(225))
		{
			// This relic scales the maximum pathing speed by its value as a percent.
			aiPath.maxSpeed = aiPath.maxSpeed * (1 + GameManager.instance.GetRelicValue(225) * 0.01f);		// relic speed of sound
		}

		if (GameManager.instance.runSettings.currentRelics.Contains(146))
		{
			maxHP = maxHP * (1 - GameManager.instance.GetRelicValue(146) * 0.01f);							// relic afterburner
		}

		if (GameManager.instance.runSettings.currentRelics.Contains(248))
		{
			maxHP = maxHP * (1 - GameManager.instance.GetRelicValue(248) * 0.01f);							// relic cursed chalice
		}

		// Infects spawning enemies until the per-room counter reaches the rounded relic value; at
		// value 2 only the first two enemies of a room are infected.
		if (GameManager.instance.runSettings.currentRelics.Contains(196) && GameManager.instance.corruptedEnemiesSpawnedThisRoom < Mathf.RoundToInt(GameManager.instance.GetRelicValue(196)))
		{
			GameManager.instance.corruptedEnemiesSpawnedThisRoom += 1;
			isInfected = true;
			statusEffectIcons[0].SetActive(true);
			GameManager.instance.statCounter.StatChange(67, 1);
			GameManager.instance.procketRelics.RelicProcked(196, 2);
		}

		// HP starts full at the final maxHP.
		currentHP = maxHP;
		GameManager.instance.enemyListAlive.Add(this);

		// Finds the fill image at the child path Fill Area, then Fill, under the slider; its
		// colour is changed later by status effects and HPBarColorChange.
		fill = slider.transform.Find("Fill Area").transform.Find("Fill").GetComponent<Image>();	// setting up the HP bar
		slider.maxValue = maxHP;																	// same
		rectT = slider.GetComponent<RectTransform>();

		UpdateHpBar(maxHP);
				
		// A random free chat name goes on this enemy and moves from the free pool to the alive
		// set; Death moves it back. The text alpha is twitchSettings[1] taken as a percent.
		if (GameManager.instance.twitch.chatBecomesEnemy && GameManager.instance.twitch.userNamesForEnemies.Count > 0)
		{
			string name = GameManager.instance.twitch.userNamesForEnemies[UnityEngine.Random.Range(0, GameManager.instance.twitch.userNamesForEnemies.Count)];
			twitchNameText.text = name;
			GameManager.instance.twitch.userNamesForEnemiesCurrentlyAlive.Add(name);
			GameManager.instance.twitch.userNamesForEnemies.Remove(name);
			twitchNameText.color = new Color(1, 1, 1, GameManager.instance.saveLoad.twitchSettings[1] * 0.01f);
		}
		else
		{
			twitchNameText.gameObject.SetActive(false);
		}

		// look at me, i'm already tired
		StartCoroutine(TiredMeter());
	}

	/// <summary>
	/// Walk animation plays only when both tests hold: pathing speed above 1, and a distance from
	/// prevPosition, which StartCall records at spawn, greater than 0.02 × deltaTime.
	/// </summary>
	protected virtual void Move()//main function to call for movement each class
	{
		// movement and animation stuff
		if (aiPath.velocity.magnitude > 1f && 
			Vector3.Distance(prevPosition, transform.position) > 0.02f * Time.deltaTime)	// checking for high velocity OR the unit is actually moving
		{
			myAnim.SetInteger("ActionNum", 1);
			// Keeps the HP bar oriented to match the current facing while walking.
			UpdateLocalScaleHealthSlider();
		}
		else
		{
			myAnim.SetInteger("ActionNum", 0);
		}
	}

	/// <summary>
	/// Alternates moving and resting while alive. The first rest is half length: with min 1 and max
	/// 4 it lasts 0.5 to 2 s; afterwards the enemy moves for tiredCounter × 0.8 to 1.2 s, then
	/// rests 1 to 4 s, and repeats.
	/// </summary>
	IEnumerator TiredMeter()
	{
		if (tiredCounter == 0)
			yield break;

		isTired = true;
		aiPath.canMove = false;
		aiPath.canSearch = false;
		float tired = UnityEngine.Random.Range(minTiredDuration, maxTiredDuration) * 0.5f;
		yield return new WaitForSeconds(tired);
		isTired = false;
		aiPath.canMove = true;
		aiPath.canSearch = true;

		while (isAlive)
		{
			float counter = tiredCounter * UnityEngine.Random.Range(0.8f, 1.2f);
			yield return new WaitForSeconds(counter);
			isTired = true;
			aiPath.canMove = false;
			aiPath.canSearch = false;
			// Switches to the idle animation so the enemy does not walk in place during a rest.
			myAnim.SetInteger("ActionNum", 0);
			tired = UnityEngine.Random.Range(minTiredDuration, maxTiredDuration);
			yield return new WaitForSeconds(tired);
			isTired = false;
			aiPath.canMove = true;
			aiPath.canSearch = true;
		}
	}

	/// <summary>
	/// Lets pathing run after 2 s and clears isMidAttack one second later, 3 s after the start.
	/// </summary>
	public IEnumerator StartDelay()
	{
		yield return new WaitForSeconds(2);
		aiPath.canMove = true;
		aiPath.canSearch = true;
		yield return new WaitForSeconds(1);
		isMidAttack = false;
	}

	/// <summary>
	/// Takes the body's facing sign with a fixed 0.01 magnitude: scaleSize 2 facing left gives
	/// localScale (-2, 2, 2) and a slider scale of (-0.01, 0.01, 0.01).
	/// </summary>
	public void UpdateLocalScaleHealthSlider()
	{
		slider.transform.localScale = transform.localScale / 100 / scaleSize;
	}

	/// <summary>
	/// Negative x scale makes the enemy face left; the HP bar is updated to match.
	/// </summary>
	public void LocalScale(bool lookRight)
	{
		transform.localScale = lookRight ? new Vector3(scaleSize, scaleSize, scaleSize) : new Vector3(-scaleSize, scaleSize, scaleSize);
		UpdateLocalScaleHealthSlider();
	}

	/// <summary>
	/// Two 0.05 s flashes followed by 0.15 s of base material, 0.3 s in all. While isFlashing is
	/// set, WhiteFlash leaves the sprite alone for enemies that cannot be staggered.
	/// </summary>
	public IEnumerator PreAttackFlash()
	{
		isFlashing = true;
		sprite.material = attackFlashMaterial;
		yield return new WaitForSeconds(0.05f);
		sprite.material = materialBase;
		yield return new WaitForSeconds(0.05f);
		sprite.material = attackFlashMaterial;
		yield return new WaitForSeconds(0.05f);
		sprite.material = materialBase;
		yield return new WaitForSeconds(0.15f);
		isFlashing = false;
	}

	/// <summary>
	/// Runs until stopped from outside. Each frame it faces the enemy toward the player attack
	/// object and turns the arrow toward it, using the LookRotation pitch angle with separate
	/// offsets for right and left facing.
	/// </summary>
	public IEnumerator DirectionArrowRotation()
	{
		directionArrowHasStarted = true;
		Vector3 diff = GameManager.instance.playerAttack.transform.position - transform.position;
		while (true)
		{ 
			diff = GameManager.instance.playerAttack.transform.position - transform.position;
			{
				Quaternion roto = Quaternion.LookRotation(diff);
				LocalScale(diff.x > 0);

				if (diff.x > 0)
					attackDirectionArrow.transform.eulerAngles = new Vector3(0, 0, -roto.eulerAngles.x - 90);	
				else
					attackDirectionArrow.transform.eulerAngles = new Vector3(0, 0, roto.eulerAngles.x + 180 - 90);	
			}
			// Repeats once per frame.
			yield return new WaitForEndOfFrame();
		}
	}

	/// <summary>
	/// With relic 242 and difficulty 0 it returns early, so the arrow keeps tracking and target
	/// keeps its old value.
	/// </summary>
	public void StopDirectionArrowRotationAndSetFinalTarget(int difficulty)
	{
		if (GameManager.instance.runSettings.currentRelics.Contains(242) && difficulty == 0)
			return;

		if (!directionArrowHasStarted)
			return;

		directionArrowHasStarted = false;
		StopCoroutine(directionArrowCoroutine);
		// The position is read once here, so the attack aims where the player stood when the arrow
		// stopped.
		target = player.transform.position;
	}

	/// <summary>
	/// The bar never shows less than one ninth of max so a sliver stays visible: with max 90 and 4
	/// HP it shows 10. The parameter drives the display, while the relic checks below read the
	/// currentHP field.
	/// </summary>
	public void UpdateHpBar(float currentHp)
	{
		float shownHealth = currentHp;
		if (shownHealth < maxHP/9)
			shownHealth = maxHP/9;

		slider.value = shownHealth;

		// At zero or below the bar hides and the enemy is queued for the dead list; the relic
		// rolls are skipped.
		if (currentHp <= 0)
		{
			slider.gameObject.SetActive(false);
			DeadListDelay();
			return;
		}
		else
		{
			if (currentHp / maxHP < 0.35f)
				canBeStaggered = true;

			// Poison and burn set their own fill colour, so the normal colour is applied only when
			// neither is active.
			if (!isPoisoned && !isBurning)
				HPBarColorChange(currentHp);
		}

		// Rolls on every call, including poison ticks and burn hits, since both end up here.
		if (GameManager.instance.runSettings.currentRelics.Contains(2) && UnityEngine.Random.Range(0f, 100f) < GameManager.instance.GetRelicValue(2))	// relic spare change
		{
			GameManager.instance.currency.SpawnCoins(transform.position, 1);
			GameManager.instance.procketRelics.RelicProcked(2, 2);
		}

		// Finishes off a low enemy with a hit of 1.1 × current HP tagged ID 1. With max 100, value
		// 20 and 15 HP left, Hit gets 16.5 and the nested UpdateHpBar call sees -1.5, so it
		// returns early without rolling again.
		if (GameManager.instance.runSettings.currentRelics.Contains(198) && currentHP <= maxHP * GameManager.instance.GetRelicValue(198) * 0.01f)										// relic second wind
		{
			float damage = currentHP * 1.1f;
			List<int> l = new List<int>();
			l.Add(1);
			Hit(damage, Vector3.zero, l, false);
			GameManager.instance.procketRelics.RelicProcked(198, 2);
		}
	}

	/// <summary>
	/// Sets the new maximum and animates the bar back up from empty.
	/// </summary>
	public void RefillHpBar(float newMaxHP)
	{
		maxHP = newMaxHP;
		slider.maxValue = maxHP;
		StartCoroutine(ReffilHpBarEnum());
	}

	/// <summary>
	/// Heavy unstaggerable enemies show blue; otherwise at least 50% is green, under 25% red, and
	/// from 25% to under 50% orange.
	/// </summary>
	public void HPBarColorChange(float currentHp)
	{
		if (enemyType == EnemyType.Heavy && !canBeStaggered)
			fill.color = healthColorBlue;	
		else if (currentHp / maxHP >= 0.5f)
			fill.color = healthColorGreen;
		else if (currentHp / maxHP < 0.25f)
			fill.color = healthColorRed;
		else if (currentHp / maxHP < 0.5f)
			fill.color = healthColorOrange;
	}

	/// <summary>
	/// Enemies flagged isBossOrOther are skipped; a projectile with zero or negative damage does
	/// nothing.
	/// </summary>
	void OnTriggerEnter2D(Collider2D other)
	{
		if (isBossOrOther)
			return;
			
		if (other.CompareTag("PlayerProjectile") || other.CompareTag("PlayerProjectileRanged"))
		{
			if (isAlive)
			{
				PlayerDamage pd = other.GetComponent<PlayerDamage>();
				if (pd.damage <= 0)
					return;

				lastDamagedBy = other.tag;	// if enemy dies from another source, make sure we dont have an error with Death() in EnemyMinion
				// x carries the damage amount and y equals 1 for a critical hit.
				Vector2 dmg = pd.ReturnDamage(transform.position);

				// The push direction points from the enemy toward the projectile's parent;
				// WhiteFlash negates it, so the enemy is knocked away from the source.
				Hit(dmg.x, (other.transform.parent.position - transform.position).normalized, pd.damageID, dmg.y == 1);
				
				if (customHitFunction != null)	// Call the custom hit function if it exists
					customHitFunction.Invoke();
			}
		}
	}

	/// <summary>
	/// Order: callback, guard, full-HP snapshot, status effects from damage IDs and relics, damage
	/// modifiers, HP loss, kill relics, bar update, sound, chain lightning, stagger and flash.
	/// Death itself is left to WhiteFlash, or to the poison and burn loops.
	/// </summary>
	public void Hit(float damage, Vector3 pushbackDir, List<int> damageIdList, bool wasItCrit = false)
	{
		if (customDamageHitFunction != null)
			customDamageHitFunction.Invoke();

		if (!isAlive || currentHP <= 0 || damage <=0)
			return;

		// Taken before any damage so the kill relics below can tell a one-hit kill from full HP.
		if (currentHP >= maxHP)
			hadFullHP = true;
		else
			hadFullHP = false;

		if (GameManager.instance.CheckDamageID(damageIdList, 7))																			// this is for the shocker ability when its upgraded
		{
			isInfected = true;
			GameManager.instance.statCounter.StatChange(67, 1);
			statusEffectIcons[0].SetActive(true);
		}

		if (GameManager.instance.CheckDamageID(damageIdList, 9))																			// this is for the scream ability
		{
			TriggerFear(4);
		}

		if (GameManager.instance.CheckDamageID(damageIdList, 10))																			// this is for the flamethrower ability
		{
			TriggerBurn(3.5f);
		}

		// Restarting the coroutine resets the poison duration instead of stacking a second one.
		if (GameManager.instance.CheckDamageID(damageIdList, 19))																			// this is for toxic gas ability
		{
			if (poisonCoroutine != null)
				StopCoroutine(poisonCoroutine);
			poisonCoroutine = StartCoroutine(Poisoned(4));
		}

		// Most relic rolls compare a 0 to 100 roll with the relic value, which acts as a percent
		// chance.
		if (GameManager.instance.runSettings.currentRelics.Contains(28) && GameManager.instance.CheckDamageID(damageIdList, 2) && UnityEngine.Random.Range(0f, 100f) <= GameManager.instance.GetRelicValue(28))
		{
			if (poisonCoroutine != null)																									// relic Silence!
				StopCoroutine(poisonCoroutine);
			poisonCoroutine = StartCoroutine(Poisoned(4));
			GameManager.instance.procketRelics.RelicProcked(28, 2);
		}

		if (GameManager.instance.runSettings.currentRelics.Contains(80) && GameManager.instance.CheckDamageID(damageIdList, 5) && UnityEngine.Random.Range(0f, 100f) <= GameManager.instance.GetRelicValue(80))
		{
			if (poisonCoroutine != null)																									// relic hounds revenge
				StopCoroutine(poisonCoroutine);
			poisonCoroutine = StartCoroutine(Poisoned(4));
			GameManager.instance.procketRelics.RelicProcked(80, 2);
		}

		if (GameManager.instance.runSettings.currentRelics.Contains(81) && GameManager.instance.CheckDamageID(damageIdList, 4) && UnityEngine.Random.Range(0f, 100f) <= GameManager.instance.GetRelicValue(81))
		{
			if (poisonCoroutine != null)																									// relic hounds revenge
				StopCoroutine(poisonCoroutine);
			poisonCoroutine = StartCoroutine(Poisoned(4));
			GameManager.instance.procketRelics.RelicProcked(81, 2);
		}

		if (GameManager.instance.runSettings.currentRelics.Contains(183) && GameManager.instance.CheckDamageID(damageIdList, 2) && UnityEngine.Random.Range(0f, 100f) < GameManager.instance.GetRelicValue(183))
		{
			TriggerBurn(3.5f);																												// relic gunsmith
			GameManager.instance.procketRelics.RelicProcked(183, 2);
		}

		if (GameManager.instance.runSettings.currentRelics.Contains(184) && GameManager.instance.CheckDamageID(damageIdList, 5) && UnityEngine.Random.Range(0f, 100f) < GameManager.instance.GetRelicValue(184))
		{
			TriggerBurn(3.5f);																												// relic hounds revenge
			GameManager.instance.procketRelics.RelicProcked(184, 2);
		}

		if (GameManager.instance.runSettings.currentRelics.Contains(185) && GameManager.instance.CheckDamageID(damageIdList, 4) && UnityEngine.Random.Range(0f, 100f) < GameManager.instance.GetRelicValue(185))
		{
			TriggerBurn(3.5f);																												// relic hounds revenge
			GameManager.instance.procketRelics.RelicProcked(185, 2);
		}

		if (GameManager.instance.runSettings.currentRelics.Contains(189) && GameManager.instance.CheckDamageID(damageIdList, 17) && UnityEngine.Random.Range(0f, 100f) < GameManager.instance.GetRelicValue(189))
		{
			TriggerBurn(3.5f);																												// relic baptism by fire (not sentries though)
			GameManager.instance.procketRelics.RelicProcked(189, 2);
		}

		// Fixed 50% chance; the relic value is used as the fear duration in seconds.
		if (GameManager.instance.runSettings.currentRelics.Contains(206) && GameManager.instance.CheckDamageID(damageIdList, 3) && UnityEngine.Random.Range(0f, 1f) < 0.5f)	// relic this arena is our domain (not sentries though)
		{
			TriggerFear(GameManager.instance.GetRelicValue(206));
			GameManager.instance.procketRelics.RelicProcked(206, 2);
		}

		if (GameManager.instance.runSettings.currentRelics.Contains(207) && GameManager.instance.CheckDamageID(damageIdList, 5) && UnityEngine.Random.Range(0f, 1f) < 0.5f)	// relic this arena is our domain (not sentries though)
		{
			TriggerFear(GameManager.instance.GetRelicValue(207));
			GameManager.instance.procketRelics.RelicProcked(207, 2);
		}

		if (GameManager.instance.runSettings.currentRelics.Contains(228) && GameManager.instance.CheckDamageID(damageIdList, 3) && UnityEngine.Random.Range(0f, 100f) < GameManager.instance.GetRelicValue(228))			// the plague
		{
			GameManager.instance.procketRelics.RelicProcked(228, 2);
			isInfected = true;
			statusEffectIcons[0].SetActive(true);
			GameManager.instance.statCounter.StatChange(67, 1);
		}

		if (GameManager.instance.runSettings.currentRelics.Contains(229) && GameManager.instance.CheckDamageID(damageIdList, 14) && GameManager.instance.CheckDamageID(damageIdList, 17) && UnityEngine.Random.Range(0f, 100f) < GameManager.instance.GetRelicValue(229))
		{
			GameManager.instance.procketRelics.RelicProcked(229, 2);												// chain infection
			isInfected = true;
			statusEffectIcons[0].SetActive(true);
			GameManager.instance.statCounter.StatChange(67, 1);
		}

		if (GameManager.instance.runSettings.currentRelics.Contains(231) && GameManager.instance.CheckDamageID(damageIdList, 21) && UnityEngine.Random.Range(0f, 100f) < GameManager.instance.GetRelicValue(231))		// relic spicy clicker
		{
			TriggerBurn(3.5f);
			GameManager.instance.procketRelics.RelicProcked(231, 2);
		}

		// A single hit of at least value% of max becomes a full-bar hit: with max 200 and value
		// 30, a 60 damage hit becomes 200.
		if (GameManager.instance.runSettings.currentRelics.Contains(25) && GameManager.instance.CheckDamageID(damageIdList, 1) && damage >= maxHP * (GameManager.instance.GetRelicValue(25) * 0.01f))	// relic titan killer
		{
			damage = maxHP;
			GameManager.instance.procketRelics.RelicProcked(25, 2);
		}

		// Multiplies by the raw relic value, not a percent, while the target is both poisoned and
		// burning.
		if (GameManager.instance.runSettings.currentRelics.Contains(192) && isPoisoned && isBurning)								// relic volatile mix
		{
			damage *= GameManager.instance.GetRelicValue(192);
			GameManager.instance.procketRelics.RelicProcked(192, 2);
		}			

		///////////////////////////// do the damage here ////////////////////////////////
		currentHP -= damage;

		// Kills from full HP with an ID 1 hit restore health, up to the rounded relic value times
		// per run.
		if (GameManager.instance.runSettings.currentRelics.Contains(37) && currentHP <= 0 && hadFullHP && GameManager.instance.CheckDamageID(damageIdList, 1) && Mathf.RoundToInt(GameManager.instance.GetRelicValue(37)) > GameManager.instance.runSettings.numberOfSoulRecyclerProcks)			// relic soul recylcer
		{
			GameManager.instance.playerHealth.HealthChange(0, 0, 1);
			GameManager.instance.procketRelics.RelicProcked(37, 2);
			GameManager.instance.runSettings.numberOfSoulRecyclerProcks++;
		}	

		if (GameManager.instance.runSettings.currentRelics.Contains(68) && currentHP <= 0 && hadFullHP && GameManager.instance.CheckDamageID(damageIdList, 1))												// relic joyride
		{
			GameManager.instance.currency.SpawnCoins(transform.position, Mathf.RoundToInt(GameManager.instance.GetRelicValue(68)));
			GameManager.instance.procketRelics.RelicProcked(68, 2);
		}	

		if (GameManager.instance.runSettings.currentRelics.Contains(258) && GameManager.instance.CheckDamageID(damageIdList, 5) && UnityEngine.Random.Range(0f, 100f) <= GameManager.instance.GetRelicValue(258))			// relic incendiary ammo
		{
			Instantiate(GameManager.instance.eventPlayerExplosion, transform.position, Quaternion.identity);
			GameManager.instance.procketRelics.RelicProcked(258, 2);
		}	
		
		///////////////////////////////////////////////////////////////////////////////

		UpdateHpBar(currentHP);

		// hit sounds
		if (bodyHitSounds.Length > 0)
		{
			// With two or more clips a crit plays the last clip. Otherwise, with three or more, a
			// random clip other than the last plays (3 clips give index 0 or 1); with one or two
			// clips index 0 plays.
			if (bodyHitSounds.Length > 1 & wasItCrit)
				GameManager.instance.soundEffetcs.PlayAudio(bodyHitSounds[bodyHitSounds.Length - 1], 0.9f, 1.1f, 1f, 0, true, transform.position);
			else if (bodyHitSounds.Length > 2)
				GameManager.instance.soundEffetcs.PlayAudio(bodyHitSounds[UnityEngine.Random.Range(0, bodyHitSounds.Length - 1)], 0.9f, 1.1f, 1f, 0, true, transform.position);
			else
				GameManager.instance.soundEffetcs.PlayAudio(bodyHitSounds[0], 0.9f, 1.1f, 1f, 0, true, transform.position);
		}

		// chain lightning
		if (GameManager.instance.runSettings.currentRelics.Contains(106) && GameManager.instance.CheckDamageID(damageIdList, 2) && UnityEngine.Random.Range(0f, 100f) < GameManager.instance.GetRelicValue(106))
		{
			GameManager.instance.playerAttack.SpawnChainLightning(transform.position, this, false);										// relic batter up
			GameManager.instance.procketRelics.RelicProcked(106, 2);
		}

		if (GameManager.instance.runSettings.currentRelics.Contains(135) && GameManager.instance.CheckOutfitId(1) && GameManager.instance.CheckDamageID(damageIdList, 15))					// relic static cling
		{
			GameManager.instance.playerAttack.SpawnChainLightning(transform.position, this, false);
			GameManager.instance.procketRelics.RelicProcked(135, 2);
		}

		if (GameManager.instance.runSettings.currentRelics.Contains(141) && GameManager.instance.CheckOutfitId(1) && GameManager.instance.CheckDamageID(damageIdList, 16))					// relic point, click, zap
		{
			GameManager.instance.playerAttack.SpawnChainLightning(transform.position, this, false);
			GameManager.instance.procketRelics.RelicProcked(141, 2);
		}
	
		// Staggerable enemies lose the attack in progress and any earlier flash; unstaggerable
		// ones keep their flash running alongside the new one.
		if (canBeStaggered)																												// enemy is stunned if they can be
		{
			if (attackCoroutine != null)
				StopCoroutine(attackCoroutine);

			if (whiteFlash != null)
				StopCoroutine(whiteFlash);
		}

		whiteFlash = StartCoroutine(WhiteFlash(pushbackDir, damageIdList));
	}

	/// <summary>
	/// Pushes the body at twice the reversed direction for 0.2 s, then stops it. For staggerable
	/// enemies it also freezes animation and pathing and sets isMidAttack for the stagger.
	/// </summary>
	public IEnumerator WhiteFlash(Vector3 pushbackDir, List<int> damageIdList)
	{
		if (canBeStaggered)																												// enemy is stunned if they can be
		{
			myAnim.SetInteger("ActionNum", 0);
			myAnim.enabled = false;
		}

		body2D.velocity = pushbackDir * -2;

		if (canBeStaggered)																												// enemy is stunned if they can be
		{
			aiPath.canMove = false;
			aiPath.canSearch = false;
			isMidAttack = true;
		}

		// White overlay with a random hit colour, unless an unstaggerable enemy is in its
		// pre-attack flash.
		if (canBeStaggered || !isFlashing)
		{
			sprite.material = materialSolidWhite;
			sprite.color = GameManager.instance.hitColors[UnityEngine.Random.Range(0, GameManager.instance.hitColors.Length)];
		}

		yield return new WaitForSeconds(0.2f);
		body2D.velocity = Vector3.zero;		//knockback
		sprite.material = materialBase;
	
		// A poisoned enemy keeps a purple tint after the flash.
		if (!isPoisoned)
			sprite.color = Color.white;
		else
			sprite.color = new Color32(244, 206, 255, 255);

		myAnim.enabled = true;

		// check if died
		if (currentHP <= 0 && isAlive)
		{
			Death(damageIdList);
			yield break;
		}
		
		// Stagger lasts 0.5 to 1 s plus 3 × the missing HP fraction: at 40 of 100 HP that adds
		// 1.8, for 2.3 to 2.8 s. Damage ID 13 doubles it and keeps pathing off throughout.
		if (canBeStaggered)																												// enemy is stunned if they can be
		{
			aiPath.canMove = true;
			aiPath.canSearch = true;
			float time = UnityEngine.Random.Range(0.5f, 1f);
			time += 3 * (1 - currentHP/maxHP);
			if (GameManager.instance.CheckDamageID(damageIdList, 13))
			{
				time *= 2;
				aiPath.canMove = false;
				aiPath.canSearch = false;
			}
			yield return new WaitForSeconds(time);
			isMidAttack = false;
			aiPath.canMove = true;
			aiPath.canSearch = true;
		}			// you can hit me but you cant stop me
		
	}

	/// <summary>
	/// Stops every coroutine on this enemy, including the one calling Death, then plays the death
	/// animation, disables physics and rolls rewards and death relics. CancelAllStatusEffects runs
	/// last because the relic checks above still read isPoisoned, isBurning and isFeared.
	/// </summary>
	public void Death(List<int> damageIdList)
	{
		if (customDeathFunction != null)
			customDeathFunction.Invoke();

		if (attackCoroutine != null)
			StopCoroutine(attackCoroutine);

		StopAllCoroutines();
		GameManager.instance.EnemyKilled(enemyTypeID);

		sprite.material = materialBase;
		myAnim.enabled = true;
		myAnim.SetInteger("ActionNum", 10);
		isAlive = false;
		// With simulation off the body and its colliders leave the physics world, so no further
		// triggers reach it.
		body2D.simulated = false;

		if (deathSounds.Length > 0)
		{
			audioSource.pitch = UnityEngine.Random.Range(0.9f, 1.1f);
			audioSource.PlayOneShot(deathSounds[UnityEngine.Random.Range(0, deathSounds.Length)]);
		}

		// play blood effect
		for (int i = 0; i < 3; i++)			// this is for blood particles
		{
			// Each splatter lands 0.2 to 0.6 up and to the right with a small random depth; the
			// third argument grows 0, 0.1 and 0.2 across the three.
			Vector3 pos = new Vector3(transform.position.x + UnityEngine.Random.Range(0.2f,0.6f), transform.position.y + UnityEngine.Random.Range(0.2f,0.6f), 0f);		//randomly position the blood pooled towards character to extreme edge of sprite
			pos += new Vector3(0, 0, UnityEngine.Random.Range(0f, 0.1f));

			Pooler.instance.BloodSplatter(pos, transform.position, i * 0.1f, colorBlood);
		}

		aiPath.canMove = false;
		aiPath.canSearch = false;

		// roll to see if a pickup spawns
		int droppoints = UnityEngine.Random.Range(-4, 3);
		if (droppoints < 0)
			droppoints = 0;

		// Ranged enemies drop extra coins equal to the rounded relic value.
		if (GameManager.instance.runSettings.currentRelics.Contains(42) && enemyType == EnemyType.Ranged)			// relic indiscretion
		{
			droppoints += Mathf.RoundToInt(GameManager.instance.GetRelicValue(42));
			GameManager.instance.procketRelics.RelicProcked(42, 2);
		}

		if (droppoints > 0)
		{
			GameManager.instance.currency.SpawnCoins(transform.position, droppoints);
		}

		// also roll for level bar
		if (GameManager.instance.playerLevelManager)
			GameManager.instance.playerLevelManager.SpawnExperience(transform.position, false, false);

		// now roll for health
		float chance = 0.05f;							// this is chance for a health drop
		// Each relic raises the 5% health chance by its value as a percent: value 50 gives 7.5%.
		if (GameManager.instance.runSettings.currentRelics.Contains(253))
			chance = chance * (1 + GameManager.instance.GetRelicValue(253) * 0.01f);			// this is relic butcher
		if (GameManager.instance.runSettings.currentRelics.Contains(260))
			chance = chance * (1 + GameManager.instance.GetRelicValue(260) * 0.01f);			// this is relic uranium enrichment
		if (chance >= UnityEngine.Random.Range(0f, 1f))
			GameManager.instance.GetComponent<PowerUpManager>().DropHealth(transform.position, false);

		// Started after StopAllCoroutines, so that call does not cancel it.
		StartCoroutine(DeathAnimConfirm());		// used to make sure enemy wont move or move their sprite before playing an animation that will trigger .

		if (GameManager.instance.runSettings.currentRelics.Contains(61) && GameManager.instance.CheckDamageID(damageIdList, 4))									// relic sentry procs
		{
			GameManager.instance.playerAttack.ChangeEnergyAmount(Mathf.RoundToInt(GameManager.instance.GetRelicValue(61)));
			GameManager.instance.procketRelics.RelicProcked(61, 2);
		}

		// These relics trigger only when the enemy dies while poisoned.
		if (isPoisoned)
		{
			if (GameManager.instance.runSettings.currentRelics.Contains(77))				// relic in the furnace
			{
				Instantiate(GameManager.instance.bigExplosion, transform.position, Quaternion.identity);
				GameManager.instance.procketRelics.RelicProcked(77, 2);
			}	

			if (GameManager.instance.runSettings.currentRelics.Contains(78))				// relic tanked it
			{
				GameManager.instance.playerAttack.SpawnChainLightning(transform.position, this, true);
				GameManager.instance.procketRelics.RelicProcked(78, 2);
			}	

			if (GameManager.instance.runSettings.currentRelics.Contains(79))				// relic corpulent experiment
			{
				GameManager.instance.skills.SpawnZombie(transform.position, false);
				GameManager.instance.procketRelics.RelicProcked(79, 2);
			}

			if (GameManager.instance.runSettings.currentRelics.Contains(193))				// relic zombie outbreak
			{
				Instantiate(GameManager.instance.poisonCloud, transform.position, Quaternion.identity);
				GameManager.instance.procketRelics.RelicProcked(193, 2);
			}	
		}

		if (isBurning)
		{
			// Spreads burn to the closest alive enemy that is not yet burning. This enemy is
			// skipped as well, since it is burning in this branch.
			if (GameManager.instance.runSettings.currentRelics.Contains(187) && GameManager.instance.enemyListAlive.Count > 0 && UnityEngine.Random.Range(0f, 100f) < GameManager.instance.GetRelicValue(187))								// relic bullrush
			{
				List<EnemyBase> list = new List<EnemyBase>();

				// building the enemyListAlive but without enemies that are already burning (just spread to an unburning enemy)
				for (int i = 0; i < GameManager.instance.enemyListAlive.Count; i++)
				{
					if (GameManager.instance.enemyListAlive[i].isBurning)
						continue;

					list.Add(GameManager.instance.enemyListAlive[i]);
				}

				if (list.Count > 0)
				{
					EnemyBase closestEnemy = list[0];
					float distance = Vector2.Distance(list[0].transform.position, transform.position);						// used to find distance between this and every enemy

					for (int i = 1; i < list.Count; i++) 
					{
						float newDistance = Vector2.Distance(list[i].transform.position, transform.position);
						if (newDistance < distance)
						{
							closestEnemy = list[i];
							distance = newDistance;
						}
					}

					closestEnemy.TriggerBurn(3.5f);
					GameManager.instance.procketRelics.RelicProcked(187, 2);
				}
			}

			if (GameManager.instance.runSettings.currentRelics.Contains(190))				// relic pyromancer
			{
				GameManager.instance.playerAttack.ChangeEnergyAmount(Mathf.RoundToInt(GameManager.instance.GetRelicValue(190)));
				GameManager.instance.procketRelics.RelicProcked(190, 2);
			}	

			if (GameManager.instance.runSettings.currentRelics.Contains(194)  && UnityEngine.Random.Range(0f, 100f) < GameManager.instance.GetRelicValue(194))			// relic overkill
			{
				Instantiate(GameManager.instance.eventPlayerExplosion, transform.position, Quaternion.identity);
				GameManager.instance.procketRelics.RelicProcked(194, 2);
			}	

			// The value is read as a percent and scaled to match the 0 to 1 roll.
			if (GameManager.instance.runSettings.currentRelics.Contains(195) && UnityEngine.Random.Range(0f, 1f) < GameManager.instance.GetRelicValue(195) * 0.01f)			// relic pyromaniac
			{
				GameManager.instance.playerAttack.SpawnChainLightning(transform.position, this, false);
				GameManager.instance.procketRelics.RelicProcked(195, 2);
			}	
		}

		if (GameManager.instance.runSettings.currentRelics.Contains(36) && UnityEngine.Random.Range(0f, 1f) < 0.2f)				// relic mana burnout!
		{
			GameManager.instance.playerAttack.ChangeEnergyAmount(Mathf.RoundToInt(GameManager.instance.GetRelicValue(36)));
			GameManager.instance.procketRelics.RelicProcked(36, 2);
		}	

		if (GameManager.instance.runSettings.currentRelics.Contains(103) && UnityEngine.Random.Range(0f, 100f) < GameManager.instance.GetRelicValue(103))					// relic triggerfinger
		{
			GameManager.instance.playerAttack.ChangeEnergyAmount(1);
			GameManager.instance.procketRelics.RelicProcked(103, 2);
		}	

		if (GameManager.instance.runSettings.currentRelics.Contains(121))					// relic big payout
		{
			// The integer range excludes its top, so value 3 spawns 1 to 3 props.
			int number = Mathf.RoundToInt(GameManager.instance.GetRelicValue(121) + 1);
			number = UnityEngine.Random.Range(1, number);

			for (int i = 0; i < number; i++)
			{
				Instantiate(GameManager.instance.allPropsNoTables[UnityEngine.Random.Range(0, GameManager.instance.allPropsNoTables.Length)], transform.position + new Vector3(UnityEngine.Random.Range(-0.5f,0.5f), UnityEngine.Random.Range(-0.5f,0.5f), 0f), Quaternion.identity);
			}

			GameManager.instance.procketRelics.RelicProcked(121, 2);
		}	

		if (GameManager.instance.runSettings.currentRelics.Contains(122) && isFeared)						// relic im not scared of you
		{
			GameManager.instance.playerAttack.ChangeEnergyAmount(Mathf.RoundToInt(GameManager.instance.GetRelicValue(122)));
			GameManager.instance.procketRelics.RelicProcked(122, 2);
		}	

		if (GameManager.instance.runSettings.currentRelics.Contains(133) && GameManager.instance.CheckDamageID(damageIdList, 15))					// relic shock harvester
		{
			GameManager.instance.playerAttack.ChangeEnergyAmount(Mathf.RoundToInt(GameManager.instance.GetRelicValue(133)));
			GameManager.instance.procketRelics.RelicProcked(133, 2);
		}

		if (GameManager.instance.runSettings.currentRelics.Contains(139) && GameManager.instance.CheckDamageID(damageIdList, 16))					// relic power button		
		{
			GameManager.instance.playerAttack.ChangeEnergyAmount(Mathf.RoundToInt(GameManager.instance.GetRelicValue(139)));
			GameManager.instance.procketRelics.RelicProcked(139, 2);
		}

		if (GameManager.instance.runSettings.currentRelics.Contains(166) && GameManager.instance.CheckDamageID(damageIdList, 5))					// relic break in
		{
			// Knives spread evenly around the corpse: value 4 gives 90° steps. Each starts 0.5 up
			// and 0.25 out along its direction, moving at 16 units per second.
			int maxNumberOfKnives = Mathf.RoundToInt(GameManager.instance.GetRelicValue(166));
			float angle = 360/maxNumberOfKnives;

			for (int i = 0; i < maxNumberOfKnives; i++) 
			{
				float angleToRotate = angle * i * Mathf.Deg2Rad; // degrees to radians
				Vector3 v = -new Vector3(Mathf.Cos(angleToRotate), Mathf.Sin(angleToRotate), 0);

				GameObject instantiatedObject = Instantiate(GameManager.instance.playerThrowingKnife, transform.position + Vector3.up * 0.5f + v * 0.25f, Quaternion.identity);
				Rigidbody2D rig = instantiatedObject.GetComponent<Rigidbody2D>();
				rig.velocity = v * 16;
			}

			GameManager.instance.procketRelics.RelicProcked(166, 2);
		}

		if (GameManager.instance.runSettings.currentRelics.Contains(197))													// relic no definition
		{
			GameManager.instance.playerAttack.ChangeEnergyAmount(Mathf.RoundToInt(GameManager.instance.GetRelicValue(197)));
			GameManager.instance.procketRelics.RelicProcked(197, 2);
		}

		if (GameManager.instance.CheckDamageID(damageIdList, 14))																				// this is for the diesel trail ability (for stat counter)
		{
			GameManager.instance.statCounter.StatChange(50, 1);
			if (GameManager.instance.runSettings.selectedOutfitNum == 0)
				GameManager.instance.statCounter.StatChange(44, 1);
		}

		// An infected enemy raises a zombie where it dies; the flag is cleared so it happens only
		// once.
		if (isInfected)																									// this is for when an enemy is infected with the corrupt ability (spawns a zombie when killed)
		{
			GameManager.instance.skills.SpawnZombie(transform.position, false);
			isInfected = false;
		}

		if (isFeared)
		{
			GameManager.instance.statCounter.StatChange(54, 1);
			if (GameManager.instance.runSettings.selectedOutfitNum == 2)
				GameManager.instance.statCounter.StatChange(48, 1);
		}

		for (int i = 0; i < statusEffectIcons.Length; i++)																// this is for the status effect when an enemy dies
		{
			statusEffectIcons[i].SetActive(false);
		}

		if (GameManager.instance.CheckDamageID(damageIdList, 8))
		{
			GameManager.instance.statCounter.StatChange(25, 1);										// this is for stat counter

			// Achievements unlock once the saved counters reach their thresholds, on builds where
			// isSteamBuild is set.
			if (GameManager.instance.saveLoad.allStatsCounter[25] >= 10
			&& GameManager.instance.isSteamBuild == true)
				GameManager.instance.steamIntegration.UnlockAchievement("ACH_KillEnemiesWithTraps");
		}

		if (GameManager.instance.CheckDamageID(damageIdList, 17))
		{
			GameManager.instance.statCounter.StatChange(70, 1);								// this is for stat counter
		}

		if (GameManager.instance.CheckDamageID(damageIdList, 5))
		{
			GameManager.instance.statCounter.StatChange(75, 1);						// this is for stat counter

			if (GameManager.instance.isSteamBuild == true && GameManager.instance.saveLoad.allStatsCounter[75] >= 200)
				GameManager.instance.steamIntegration.UnlockAchievement("ACH_Kill200MinionsWithRangedAttacks");
		}

		if (GameManager.instance.CheckDamageID(damageIdList, 4))
		{
			GameManager.instance.statCounter.StatChange(76, 1);						// this is for stat counter

			if (GameManager.instance.isSteamBuild == true && GameManager.instance.saveLoad.allStatsCounter[76] >= 200)
				GameManager.instance.steamIntegration.UnlockAchievement("ACH_Kill200MinionsWithAbilities");
		}

		// Returns this enemy's chat name from the alive set to the free pool so another spawn can
		// take it.
		if (GameManager.instance.twitch.chatBecomesEnemy && twitchNameText.gameObject.activeSelf)
		{
			string name = twitchNameText.text;
			GameManager.instance.twitch.userNamesForEnemiesCurrentlyAlive.Remove(name);
			GameManager.instance.twitch.userNamesForEnemies.Add(name);
			twitchNameText.gameObject.SetActive(false);
		}

		CancelAllStatusEffects();
	}

	/// <summary>
	/// Waits until the end of the frame, then sets the death animation and pathing off again in
	/// case something else changed them during that frame.
	/// </summary>
	IEnumerator DeathAnimConfirm()
	{
		yield return new WaitForEndOfFrame();
		myAnim.SetInteger("ActionNum", 10);
		aiPath.canMove = false; // stops from moving
		aiPath.canSearch = false;
	}

	private void DeadListDelay()
	{
		GameManager.instance.EnemyDeadDelay(deadListDelayTime, this);
	}

	/// <summary>
	/// The revive runs over time, but the list changes happen at once: the enemy is added to the
	/// alive list if absent and removed from the dead list.
	/// </summary>
	public void Revive()
	{
		reviveCoroutine = StartCoroutine(ReviveInum()); 
		
		if (!GameManager.instance.enemyListAlive.Contains(this))
		{	
			GameManager.instance.enemyListAlive.Add(this);
		}	

		GameManager.instance.enemyListDead.Remove(this);
	}

	/// <summary>
	/// Fills in 40 steps, one per frame: a max of 200 adds 5 each frame. The colour follows the
	/// fill, and the value is clamped to max at the end.
	/// </summary>
	public IEnumerator ReffilHpBarEnum()
	{
		slider.gameObject.SetActive(true);
		slider.value = 0;

		while (slider.value < slider.maxValue)
		{
			slider.value += slider.maxValue/40;
			HPBarColorChange(slider.value);
			yield return null;
		}

		slider.value = slider.maxValue;
	}

	/// <summary>
	/// Timeline: particles on, 0.4 s, white sprite, 0.1 s, bar refill and animation 66, particles
	/// for durationOfReviveEmmision, then a further wait. Only after that is HP full, isAlive set
	/// and physics back on; isMidAttack clears 1 s later.
	/// </summary>
	public IEnumerator ReviveInum()
	{
		isBeingRevived = true;
		
		GameManager.instance.EnemyRevived(enemyTypeID);
		ParticleSystem.EmissionModule em = reviveParticles.emission;
		em.enabled = true;
		isMidAttack = true;

		yield return new WaitForSeconds(0.4f);

		sprite.material = materialSolidWhite;

		yield return new WaitForSeconds(0.1f);

		RefillHpBar(maxHP);

		myAnim.SetInteger("ActionNum", 66);
			
		yield return new WaitForSeconds(durationOfReviveEmmision);

		em.enabled = false;

		yield return new WaitForSeconds(durationAfterReviveEmmision);

		em.enabled = false;

		sprite.material = materialBase;

		currentHP = maxHP;

		isAlive = true;

		isBeingRevived = false;
		aiPath.canMove = true;
		aiPath.canSearch = true;
		body2D.simulated = true;
		yield return new WaitForSeconds(1);
		isMidAttack = false;
	}

	/// <summary>
	/// Deals 5 damage every 0.5 s straight to currentHP, bypassing Hit, so no hit relics, flash or
	/// stagger apply. A 4 s poison gives 8 ticks and 40 damage; relic 156 scales the duration and
	/// relic 76 the damage.
	/// </summary>
	public IEnumerator Poisoned(float duration)
	{
		GameManager.instance.statCounter.StatChange(65, 1);	// this is for stat counter

		isPoisoned = true;

		if (GameManager.instance.runSettings.currentRelics.Contains(156))
			duration *= GameManager.instance.GetRelicValue(156);

		// Purple fill; UpdateHpBar leaves the colour alone while isPoisoned is set.
		fill.color = new Color32(199, 76, 255, 255);

		while (duration > 0 && isAlive)
		{
			// do damage // default poison damage is 5
			float damage = 5;
			
			if (GameManager.instance.runSettings.currentRelics.Contains(76))					// relic shocking foam
				damage *= GameManager.instance.GetRelicValue(76);
				
			currentHP -= damage;
			UpdateHpBar(currentHP);

			// Poison kills are handled here directly, because WhiteFlash never runs for a poison
			// tick.
			if (currentHP <= 0 && isAlive)
			{
				List<int> l = new List<int>();
				l.Add(0);
				Death(l);
			}

			duration -= 0.5f;

			yield return new WaitForSeconds(0.5f);
		}

		// isPoisoned is cleared only when the full duration has elapsed.
		if (duration <= 0)
			isPoisoned = false;	

		sprite.color = Color.white;
		UpdateHpBar(currentHP);
	}

	/// <summary>
	/// Restarting the coroutine makes the newest duration replace the old one. Relic 205 also
	/// applies burn and poison, using its value as their duration.
	/// </summary>
	public void TriggerFear(float duration)
	{
		GameManager.instance.statCounter.StatChange(68, 1);	// this is for stat counter
		isFeared = true;
		statusEffectIcons[1].SetActive(true);
		
		if (fearCoroutine != null)
			StopCoroutine(fearCoroutine);

		fearCoroutine = StartCoroutine(Feared(duration));

		if (GameManager.instance.runSettings.currentRelics.Contains(205))							// relic the asylum
		{
			TriggerBurn(GameManager.instance.GetRelicValue(205));

			if (poisonCoroutine != null)
				StopCoroutine(poisonCoroutine);	
			
			poisonCoroutine = StartCoroutine(Poisoned(GameManager.instance.GetRelicValue(205)));
			GameManager.instance.procketRelics.RelicProcked(205, 2);
		}	

	}

	/// <summary>
	/// Duration is the base plus extraUpgrades[2] for outfit 2, then multiplied by relic 129: 4 + 1
	/// = 5, times 1.5 gives 7.5 s. Pathing is off and the enemy is moved by hand each frame.
	/// </summary>
	public IEnumerator Feared(float duration)
	{
		float fearDuration = duration;

		if (GameManager.instance.runSettings.selectedOutfitNum == 2)
		{
			fearDuration += (GameManager.instance.runSettings.extraUpgrades[2]);
		}

		if (GameManager.instance.runSettings.currentRelics.Contains(129))
		{
			fearDuration *= GameManager.instance.GetRelicValue(129);
		}

		isFeared = true;

		while (fearDuration > 0 && isAlive)
		{
			aiPath.canMove = false;
			aiPath.canSearch = false;
			myAnim.SetInteger("ActionNum", 1);

			// With relic 209 the enemy walks toward the player attack object instead, stopping
			// within 0.2 units.
			if (GameManager.instance.runSettings.currentRelics.Contains(209))										// relic im not scared
			{
				transform.localScale = new Vector3(transform.position.x < GameManager.instance.playerAttack.transform.position.x ? scaleSize : -scaleSize, scaleSize, scaleSize);
				if (Vector2.Distance(GameManager.instance.playerAttack.transform.position, transform.position) > 0.2f)
					transform.position += (GameManager.instance.playerAttack.transform.position - transform.position).normalized * Time.deltaTime * aiPath.speed;
				else
					myAnim.SetInteger("ActionNum", 0);
			}
			else
			{
				transform.localScale = new Vector3(transform.position.x < GameManager.instance.playerAttack.transform.position.x ? -scaleSize : scaleSize, scaleSize, scaleSize);
				// Moves straight away from the player attack object at the pathing speed, facing
				// away from it.
				transform.position -= (GameManager.instance.playerAttack.transform.position - transform.position).normalized * Time.deltaTime * aiPath.speed;
			}

			fearDuration -= Time.deltaTime;

			yield return new WaitForEndOfFrame();
		}

		if (fearDuration <= 0)
			isFeared = false;

		// Pathing is turned back on when the loop ends, whether fear ran out or the enemy died.
		aiPath.canMove = true;
		aiPath.canSearch = true;

		statusEffectIcons[1].SetActive(false);
	}

	/// <summary>
	/// Relic 186 scales the duration first. During an active burn the larger of the two remaining
	/// times is kept and no new coroutine starts: 2 s left with a new 3.5 s burn leaves 3.5 s.
	/// </summary>
	public void TriggerBurn(float duration)
	{
		GameManager.instance.statCounter.StatChange(66, 1);	// this is for stat counter

		isBurning = true;

		if (GameManager.instance.runSettings.currentRelics.Contains(186))
			duration *= GameManager.instance.GetRelicValue(186);

		// isBurning was just set above, so in practice only the remaining burnDutaion decides
		// here.
		if (isBurning && burnDutaion > 0)
		{
			burnDutaion = Mathf.Max(duration, burnDutaion);
			return;
		}

		isBurning = true;
		// set icon of burning please thank you
		statusEffectIcons[2].SetActive(true);

		if (burnCoroutine != null)
			StopCoroutine(burnCoroutine);

		burnCoroutine = StartCoroutine(Burned(duration));
	}

	/// <summary>
	/// Hits for 10 once per second through Hit with ID 0, so each tick flashes and can stagger. A
	/// 3.5 s burn ticks at 3.5, 2.5, 1.5 and 0.5: four ticks and 40 damage, or 10 + 12 + 14 + 16 =
	/// 52 with relic 188.
	/// </summary>
	public IEnumerator Burned(float duration)
	{
		isBurning = true;

		startSpeed = aiPath.speed;

		// Relic 199 sets the speed to its value as a percent (value 50 halves it); without it the
		// enemy moves 1.5 times faster while burning.
		if (GameManager.instance.runSettings.currentRelics.Contains(199))
			aiPath.speed *= GameManager.instance.GetRelicValue(199) * 0.01f;
		else
			aiPath.speed *= 1.5f;

		burnDutaion = duration;

		fill.color = new Color32(210, 115, 42, 255);

		float damage = 10;

		while (burnDutaion > 0 && isAlive)
		{
			List<int> l = new List<int>();
			l.Add(0);
			Hit(damage, Vector3.zero, l, false);
			UpdateHpBar(currentHP);

			// Hit leaves killing to WhiteFlash; this calls Death right away once the tick drops HP
			// to zero.
			if (currentHP <= 0 && isAlive)
			{
				List<int> li = new List<int>();
				li.Add(0);
				Death(li);
			}

			burnDutaion -= 1;				
			
			if (GameManager.instance.runSettings.currentRelics.Contains(188))					// relic blowtorch
				damage += 2;

			yield return new WaitForSeconds(1);
		}

		if (burnDutaion <= 0)
			isBurning = false;	

		sprite.color = Color.white;
		// Restores the speed saved when this burn started.
		aiPath.speed = startSpeed;
		UpdateHpBar(currentHP);

		statusEffectIcons[2].SetActive(false);
	}

	/// <summary>
	/// Stops every status coroutine and resets their flags and icons. burnDutaion returns to 0 so
	/// the next TriggerBurn starts a fresh burn.
	/// </summary>
	public void CancelAllStatusEffects()
	{
		if (poisonCoroutine != null)
			StopCoroutine(poisonCoroutine);
		isPoisoned = false;

		if (burnCoroutine != null)
			StopCoroutine(burnCoroutine);
		isBurning = false;
		burnDutaion = 0;

		if (fearCoroutine != null)
			StopCoroutine(fearCoroutine);
		isFeared = false;

		for (int i = 0; i < statusEffectIcons.Length; i++)																// this is for the status effect when an enemy dies
		{
			statusEffectIcons[i].SetActive(false);
		}

		sprite.color = Color.white;
	}
}
