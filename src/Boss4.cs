/*
 * Runs a boss fight as a chain of coroutines. StartBoss plays an intro that hands off to Attack2,
 * where cannons fire and the boss jumps. Attack2 leads into Attack1, where pillars open, pinballs
 * are launched and the boss wanders around. Pinballs that touch the boss while it is shielded are
 * taken out of spawnedPinballs. Once that list is empty, the pillars close and a timed
 * vulnerability window opens, and Attack2 starts again afterwards. OnTriggerEnter2D limits damage
 * per window through maxDamageThisCycle, the share of health lost sets how hard the attacks are,
 * and reaching zero health runs Death.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Boss4 : MonoBehaviour
{
	public Animator myAnim;

	/// <summary>
	/// Found by name in Start. BossJumping lands the boss just to the right of it.
	/// </summary>
	private Transform playerGround;

	public GameObject damageCollider;

	public Material materialSolidWhite;

	public Material materialPhaseTwo;

	public Material pillarMaterialPhaseTwo;

	/// <summary>
	/// The material FlashInum restores after a hit flash. It becomes materialPhaseTwo when phase
	/// two begins, so later flashes return to the phase-two look.
	/// </summary>
	private Material materialBase;

	public SpriteRenderer sprite;

	/// <summary>
	/// EnemyHealth.maxHP after the relic scaling in Start. It is the divisor in
	/// GetHealthLostFraction.
	/// </summary>
	private float maxHealth;

	public float health;

	public Animator progressBarAnim;

	public GameObject bossText;

	public GameObject newCamTarget;

	private CameraController cameraController;

	[Header("Attack 1")]
	public PinballPillar[] pinballPillars;

	public GameObject ballPrefab;

	public GameObject bulletPrefab;

	public GameObject pillarBulletPhaseTwo;

	public GameObject pinballSpawnPosition;

	/// <summary>
	/// Holds a prefab until Start replaces it with a spawned instance. That instance's position is
	/// the wander target in ThrowRandomBombsAndMove.
	/// </summary>
	public GameObject randomPosition;

	public GameObject bombSpawnPosition;

	/// <summary>
	/// Destroyed on the first pinball contact. HandleIndicator keeps looping only while this
	/// reference still exists.
	/// </summary>
	public GameObject firstPinballIndicator;

	[Header("Attack 2")]
	public FireballTrap[] cannonsAll;

	public FireballTrap[] cannonsTop;

	public FireballTrap[] cannonsBot;

	public FireballTrap[] cannonsLeft;

	public FireballTrap[] cannonsRight;

	public GameObject groundSlamPrefab;

	public GameObject groundSlamSpawnPosition;

	[Header("Death")]
	public GameObject explosionPrefab;

	public GameObject gemPrefab;

	public GameObject gemPrefabFake;

	[Header("Sound")]
	public AudioSource audioSource;

	public AudioClip hitSound1;

	public AudioClip hitSound2;

	public AudioClip hitSound3;

	/// <summary>
	/// Pinballs made by ShootPinballs. Each one that touches the shielded boss is removed, and an
	/// empty list ends the pinball phase in HitByPinball.
	/// </summary>
	private List<GameObject> spawnedPinballs = new List<GameObject>();

	/// <summary>
	/// The damage still allowed before further hits are ignored. The large starting value means no
	/// practical limit until TriggerVulnerabilityInum sets a real limit for its window.
	/// </summary>
	private float maxDamageThisCycle = 100000f;

	[Header("Phase Two")]
	public GameObject phaseChangeExplosion;

	/// <summary>
	/// Either 0 or 1. Phase 1 adds a pinball, gives cannons a second-projectile chance and uses the
	/// phase-two materials.
	/// </summary>
	private int currentPhase;

	/// <summary>
	/// Handle for the wander loop, so HitByPinball can stop it.
	/// </summary>
	private Coroutine bombThrowing;

	/// <summary>
	/// While true, OnTriggerEnter2D takes the shielded path and only handles pinballs. A damaging
	/// hit sets it, and FlashInum clears it one physics step later, so at most one hit counts per
	/// step.
	/// </summary>
	private bool isDamagedThisFrame;

	private void Start()
	{
		Debug.Log("Boss 4 start");
		this.playerGround = GameObject.Find("PlayerGround").transform;
		this.materialBase = this.sprite.material;
		this.maxHealth = base.GetComponent<EnemyHealth>().maxHP;
		// Relic 217 raises maxHealth by GetRelicValue percent and relic 248 lowers it. For
		// example, with maxHP 1000 and a value of 20, relic 217 gives 1200.
		if (GameManager.instance.runSettings.currentRelics.Contains(217))
		{
			this.maxHealth *= 1f + GameManager.instance.GetRelicValue(217) * 0.01f;
		}
		if (GameManager.instance.runSettings.currentRelics.Contains(248))
		{
			this.maxHealth *= 1f - GameManager.instance.GetRelicValue(248) * 0.01f;
		}
		this.health = this.maxHealth;
		this.cameraController = UnityEngine.Object.FindObjectOfType<CameraController>();
		// Reassigning the field to the instance means later moves change the instance, not the
		// prefab.
		this.randomPosition = UnityEngine.Object.Instantiate<GameObject>(this.randomPosition, GameManager.instance.GetRandomWalkableSMALL(), Quaternion.identity);
		// With relic 247 the fight starts in phase two, with the same material and pillar-bullet
		// swap that OnTriggerEnter2D performs halfway through the fight.
		if (GameManager.instance.runSettings.currentRelics.Contains(247) && this.currentPhase == 0)
		{
			this.currentPhase = 1;
			this.materialBase = this.materialPhaseTwo;
			this.sprite.material = this.materialPhaseTwo;
			for (int i = 0; i < this.pinballPillars.Length; i++)
			{
				this.pinballPillars[i].sprite.material = this.pillarMaterialPhaseTwo;
				this.pinballPillars[i].bulletPrefab = this.pillarBulletPhaseTwo;
			}
		}
	}

	public void StartBoss()
	{
		base.StartCoroutine("StartInum");
	}

	/// <summary>
	/// Intro timeline of 0.5 + 2 + 0.5 + 3.1 + 3 = 9.1 seconds. The camera follows the boss, then
	/// moves to newCamTarget, and then Attack2 begins.
	/// </summary>
	private IEnumerator StartInum()
	{
		yield return new WaitForSeconds(0.5f);
		CameraController camera = UnityEngine.Object.FindObjectOfType<CameraController>();
		camera.target = base.gameObject;
		GameManager.instance.musicManager.ChangeClip("BossMusic", 1f);
		yield return new WaitForSeconds(2f);
		this.myAnim.SetInteger("ActionNum", -3);
		yield return new WaitForSeconds(0.5f);
		this.myAnim.SetInteger("ActionNum", 0);
		yield return new WaitForSeconds(3.1f);
		camera.target = this.newCamTarget;
		yield return new WaitForSeconds(3f);
		base.StartCoroutine("Attack2");
		yield break;
	}

	/// <summary>
	/// Sets up the pinball phase. It plays the wind-up animation, opens the pillars one by one and
	/// shows ActionNum 4 while the boss is turned based on the player's side. It then starts the
	/// wander loop and keeps its handle.
	/// </summary>
	private IEnumerator Attack1()
	{
		yield return new WaitForSeconds(0.5f);
		this.myAnim.SetInteger("ActionNum", 3);
		yield return new WaitForSeconds(1f);
		this.myAnim.SetInteger("ActionNum", 0);
		yield return new WaitForSeconds(1f);
		base.StartCoroutine(this.OpenPinballPillars());
		yield return new WaitForSeconds(1f);
		this.myAnim.SetInteger("ActionNum", 4);
		Vector3 direction = -(GameManager.instance.playerAttack.transform.position - this.pinballSpawnPosition.transform.position).normalized;
		// localScale.x becomes -1 when the player is at or to the left of the spawn point. The
		// check is repeated a second later so the facing follows the player's movement.
		base.transform.localScale = new Vector3((direction.x >= 0f) ? -1f : 1f, 1f, 1f);
		yield return new WaitForSeconds(1f);
		direction = -(GameManager.instance.playerAttack.transform.position - this.pinballSpawnPosition.transform.position).normalized;
		base.transform.localScale = new Vector3((direction.x >= 0f) ? -1f : 1f, 1f, 1f);
		this.myAnim.SetInteger("ActionNum", 0);
		yield return new WaitForSeconds(2f);
		if (this.firstPinballIndicator)
		{
			base.StartCoroutine(this.HandleIndicator());
		}
		this.bombThrowing = base.StartCoroutine("ThrowRandomBombsAndMove");
		yield break;
	}

	private IEnumerator HandleIndicator()
	{
		// Expects spawnedPinballs to already hold at least one pinball; an empty list throws here.
		this.firstPinballIndicator.GetComponent<boss4pinballIndicator>().bullet = this.spawnedPinballs[0];
		// Blinks the indicator, 4 seconds on and 8 seconds off. The loop ends once HitByPinball
		// destroys the indicator.
		while (this.firstPinballIndicator)
		{
			this.firstPinballIndicator.SetActive(true);
			yield return new WaitForSeconds(4f);
			this.firstPinballIndicator.SetActive(false);
			yield return new WaitForSeconds(8f);
		}
		yield break;
	}

	/// <summary>
	/// Endless loop that only ends when the coroutine is stopped. Each pass walks to a new point,
	/// waits 0.2 to 1 second, plays ActionNum 5 for 1 second and then pauses 2 seconds.
	/// </summary>
	private IEnumerator ThrowRandomBombsAndMove()
	{
		for (;;)
		{
			// Re-rolls the target until it is at least 6 units away. This loop does not yield, so
			// it finishes within one frame.
			while (Vector3.Distance(this.randomPosition.transform.position, base.transform.position) < 6f)
			{
				this.randomPosition.transform.position = GameManager.instance.GetRandomWalkableSMALL();
			}
			this.myAnim.SetInteger("ActionNum", 1);
			base.transform.localScale = new Vector3((base.transform.position.x < this.randomPosition.transform.position.x) ? -1f : 1f, 1f, 1f);
			// Moves at 4 units per second until within 1 unit. For example, a target 10 units away
			// takes about (10 − 1) / 4 = 2.25 seconds.
			while (Vector3.Distance(base.transform.position, this.randomPosition.transform.position) > 1f)
			{
				base.transform.position = Vector3.MoveTowards(base.transform.position, this.randomPosition.transform.position, 4f * Time.deltaTime);
				yield return null;
			}
			this.myAnim.SetInteger("ActionNum", 0);
			base.transform.localScale = new Vector3((base.transform.position.x < 0f) ? -1f : 1f, 1f, 1f);
			float wait = UnityEngine.Random.Range(0.2f, 1f);
			yield return new WaitForSeconds(wait);
			this.myAnim.SetInteger("ActionNum", 5);
			yield return new WaitForSeconds(1f);
			this.myAnim.SetInteger("ActionNum", 0);
			yield return new WaitForSeconds(2f);
		}
	}

	/// <summary>
	/// Fires a ring of 36 bullets at speed 6. Integer division gives a 10-degree step, covering 0
	/// to 350 degrees. A count that does not divide 360 evenly would leave a gap in the ring.
	/// </summary>
	public void ThrowBomb()
	{
		int bulletCount = 36;
		float angleStep = 360 / bulletCount;
		for (int i = 0; i < bulletCount; i++)
		{
			float f = angleStep * i * Mathf.Deg2Rad;
			Vector3 direction = -new Vector3(Mathf.Cos(f), Mathf.Sin(f), 0f);
			Rigidbody2D bulletBody = UnityEngine.Object.Instantiate<GameObject>(this.bulletPrefab, this.bombSpawnPosition.transform.position + Vector3.up * 0.75f + direction * 0.25f, Quaternion.identity).GetComponent<Rigidbody2D>();
			bulletBody.velocity = direction * 6f;
		}
	}

	/// <summary>
	/// Reaction to a pinball contact. It stops wandering, removes the indicator and plays a
	/// one-frame hit animation. If pinballs remain, wandering resumes after 2 seconds. Otherwise
	/// the pillars close and the vulnerability window opens. OnTriggerEnter2D restarts this
	/// coroutine by name, so a newer contact cancels a pending resume.
	/// </summary>
	private IEnumerator HitByPinball()
	{
		base.StopCoroutine(this.bombThrowing);
		if (this.firstPinballIndicator)
		{
			UnityEngine.Object.Destroy(this.firstPinballIndicator);
		}
		this.myAnim.SetInteger("ActionNum", -2);
		yield return new WaitForEndOfFrame();
		this.myAnim.SetInteger("ActionNum", 0);
		if (this.spawnedPinballs.Count > 0)
		{
			yield return new WaitForSeconds(2f);
			this.bombThrowing = base.StartCoroutine("ThrowRandomBombsAndMove");
		}
		else
		{
			base.StopCoroutine(this.bombThrowing);
			base.StartCoroutine(this.ClosePinballPillars());
			yield return new WaitForEndOfFrame();
			this.myAnim.SetInteger("ActionNum", -10);
			this.TriggerVulnerability();
		}
		yield break;
	}

	private IEnumerator OpenPinballPillars()
	{
		// Opens one pillar per physics step instead of all at once.
		for (int i = 0; i < this.pinballPillars.Length; i++)
		{
			this.pinballPillars[i].OpenPillar();
			yield return new WaitForFixedUpdate();
		}
		yield break;
	}

	private IEnumerator ClosePinballPillars()
	{
		for (int i = 0; i < this.pinballPillars.Length; i++)
		{
			this.pinballPillars[i].ClosePillar();
			yield return new WaitForFixedUpdate();
		}
		yield break;
	}

	public void ShootPinballs()
	{
		// Points from the player through the spawn point, which means the balls fly away from the
		// player.
		Vector3 aimDirection = -(GameManager.instance.playerAttack.transform.position - this.pinballSpawnPosition.transform.position).normalized;
		base.transform.localScale = new Vector3((aimDirection.x >= 0f) ? -1f : 1f, 1f, 1f);
		// GetHealthLostFraction is the share already lost, so full health gives 1 ball, 40% lost
		// gives floor(1.2)+1 = 2, and 70% lost gives 3, with one more in phase two.
		int ballCount = Mathf.FloorToInt(this.GetHealthLostFraction() * 3f) + 1;
		if (this.currentPhase == 1)
		{
			ballCount++;
		}
		// Spreads the balls over 60 degrees centred on the aim. With 3 balls the first is at aim −
		// 30 with a 30-degree step, giving −30, 0 and +30. A single ball goes straight along the
		// aim.
		float firstAngle = Mathf.Atan2(aimDirection.y, aimDirection.x) * Mathf.Rad2Deg + ((ballCount <= 1) ? 0 : -30);
		float angleStep = (ballCount <= 1) ? 0f : (60f / (ballCount - 1));
		for (int i = 0; i < ballCount; i++)
		{
			float f = (firstAngle + angleStep * i) * Mathf.Deg2Rad;
			Vector3 direction = new Vector3(Mathf.Cos(f), Mathf.Sin(f), 0f);
			GameObject pinball = UnityEngine.Object.Instantiate<GameObject>(this.ballPrefab, this.pinballSpawnPosition.transform.position + direction * 0.25f, Quaternion.identity);
			pinball.GetComponent<Rigidbody2D>().velocity = direction * 7f;
			// Tells each pinball which boss it belongs to, and adds it to the list that
			// HitByPinball counts down.
			pinball.GetComponent<PinBall>().bossObject = base.gameObject;
			this.spawnedPinballs.Add(pinball);
		}
	}

	/// <summary>
	/// Cannon phase. The cannons start firing with the pattern and length chosen by
	/// SetFirePatterens. After 2 seconds jumping starts. After the pattern's duration, jumping
	/// stops, the cannons close and Attack1 follows 1 second later.
	/// </summary>
	private IEnumerator Attack2()
	{
		yield return new WaitForSeconds(0.5f);
		this.myAnim.SetInteger("ActionNum", 3);
		yield return new WaitForSeconds(1f);
		this.myAnim.SetInteger("ActionNum", 0);
		yield return new WaitForSeconds(1f);
		base.StartCoroutine(this.OpenFireBallTraps());
		float duration = this.SetFirePatterens();
		yield return new WaitForSeconds(2f);
		// Each jump cycle lasts 5 seconds, so floor(duration / 5) gives 1, 2, 3 or 4 jumps toward
		// the player, for durations of 9.3, 14, 19 and 24 seconds.
		Coroutine jumping = base.StartCoroutine(this.BossJumping(Mathf.FloorToInt(duration / 5f)));
		yield return new WaitForSeconds(duration);
		base.StopCoroutine(jumping);
		this.myAnim.SetInteger("ActionNum", 0);
		base.StartCoroutine(this.CloseFireBallTraps());
		yield return new WaitForSeconds(1f);
		base.StartCoroutine(this.Attack1());
		yield break;
	}

	/// <summary>
	/// Each cycle has 3 seconds in the air, a landing, then a 2-second cooldown. The first `cycles`
	/// landings are beside the player, and every later landing is at the origin. For example, with
	/// a duration of 9.3 and 1 cycle, the boss lands by the player at 3 seconds and at the origin
	/// at 8 seconds. Attack2 stops the loop at 9.3 seconds.
	/// </summary>
	private IEnumerator BossJumping(int cycles)
	{
		float coolDown = 2f;
		float airTime = 3f;
		int cyclesHolder = 0;
		for (;;)
		{
			this.myAnim.SetInteger("ActionNum", 2);
			yield return new WaitForSeconds(airTime);
			if (cyclesHolder >= cycles)
			{
				base.transform.position = Vector3.zero;
			}
			else
			{
				Vector3 newPosition = this.playerGround.transform.position + Vector3.right * 0.938f;
				// Keeps the landing spot inside x from −8 to 8 and y from −8 to 6.
				newPosition = new Vector3(Mathf.Clamp(newPosition.x, -8f, 8f), Mathf.Clamp(newPosition.y, -8f, 6f), newPosition.z);
				base.transform.position = newPosition;
			}
			this.myAnim.SetInteger("ActionNum", 0);
			yield return new WaitForSeconds(coolDown);
			cyclesHolder++;
		}
	}

	public void GroundSlam()
	{
		// Shakes the camera and spawns the slam effect, then fires the same 36-bullet ring as
		// ThrowBomb from the slam point.
		this.cameraController.ScreenShake(0.15f, 0.4f);
		UnityEngine.Object.Instantiate<GameObject>(this.groundSlamPrefab, this.groundSlamSpawnPosition.transform.position, Quaternion.identity);
		int bulletCount = 36;
		float angleStep = 360 / bulletCount;
		for (int i = 0; i < bulletCount; i++)
		{
			float f = angleStep * i * Mathf.Deg2Rad;
			Vector3 direction = -new Vector3(Mathf.Cos(f), Mathf.Sin(f), 0f);
			Rigidbody2D bulletBody = UnityEngine.Object.Instantiate<GameObject>(this.bulletPrefab, this.groundSlamSpawnPosition.transform.position + Vector3.up * 0.75f + direction * 0.25f, Quaternion.identity).GetComponent<Rigidbody2D>();
			bulletBody.velocity = direction * 6f;
		}
	}

	private IEnumerator OpenFireBallTraps()
	{
		for (int i = 0; i < this.cannonsAll.Length; i++)
		{
			if (this.currentPhase == 1)
			{
				// In phase two, the second-projectile chance is 5% of the remaining health
				// fraction, clamped between 0.02 and 0.05. For example, 60% health gives 0.03, and
				// any health below 40% gives 0.02.
				this.cannonsAll[i].secondProjectileChance = Mathf.Clamp((1f - this.GetHealthLostFraction()) * 0.05f, 0.02f, 0.05f);
			}
			this.cannonsAll[i].StartShooting();
		}
		yield return new WaitForFixedUpdate();
		yield break;
	}

	private IEnumerator CloseFireBallTraps()
	{
		for (int i = 0; i < this.cannonsAll.Length; i++)
		{
			this.cannonsAll[i].StopShooting();
		}
		yield return new WaitForFixedUpdate();
		yield break;
	}

	/// <summary>
	/// Chooses cannon patterns by the share of health lost: below 25%, below 50%, below 75%, or
	/// more. It returns how many seconds Attack2 lets the cannons run. Each cannon's bool array
	/// marks the slots it fires in.
	/// </summary>
	private float SetFirePatterens()
	{
		float healthLost = this.GetHealthLostFraction();
		float result;
		if (healthLost < 0.25f)
		{
			for (int i = 0; i < this.cannonsTop.Length; i++)
			{
				// In the first band every cannon owns one slot of a top-plus-right sized array.
				// Bottom and left cannons use the mirrored index. This assumes cannonsBot is at
				// least as long as cannonsTop and cannonsLeft at least as long as cannonsRight.
				this.cannonsTop[i].firePatteren = new bool[this.cannonsTop.Length + this.cannonsRight.Length];
				this.cannonsTop[i].firePatteren[i] = true;
				this.cannonsBot[i].firePatteren = new bool[this.cannonsTop.Length + this.cannonsRight.Length];
				this.cannonsBot[i].firePatteren[this.cannonsBot.Length - 1 - i] = true;
			}
			for (int j = 0; j < this.cannonsRight.Length; j++)
			{
				this.cannonsRight[j].firePatteren = new bool[this.cannonsTop.Length + this.cannonsRight.Length];
				this.cannonsRight[j].firePatteren[j + this.cannonsTop.Length] = true;
				this.cannonsLeft[j].firePatteren = new bool[this.cannonsTop.Length + this.cannonsRight.Length];
				this.cannonsLeft[j].firePatteren[this.cannonsLeft.Length - 1 - j + this.cannonsTop.Length] = true;
			}
			result = 9.3f;
		}
		else if (healthLost < 0.5f)
		{
			for (int k = 0; k < this.cannonsTop.Length; k++)
			{
				// A whole side shares one slot of 12: top 2, bottom 5, right 8, left 11.
				this.cannonsTop[k].firePatteren = new bool[12];
				this.cannonsTop[k].firePatteren[2] = true;
				this.cannonsBot[k].firePatteren = new bool[12];
				this.cannonsBot[k].firePatteren[5] = true;
			}
			for (int l = 0; l < this.cannonsRight.Length; l++)
			{
				this.cannonsRight[l].firePatteren = new bool[12];
				this.cannonsRight[l].firePatteren[8] = true;
				this.cannonsLeft[l].firePatteren = new bool[12];
				this.cannonsLeft[l].firePatteren[11] = true;
			}
			result = 14f;
		}
		else if (healthLost < 0.75f)
		{
			for (int m = 0; m < this.cannonsTop.Length; m++)
			{
				this.cannonsTop[m].firePatteren = new bool[12];
				this.cannonsTop[m].firePatteren[5] = true;
				this.cannonsBot[m].firePatteren = new bool[12];
				this.cannonsBot[m].firePatteren[11] = true;
			}
			for (int n = 0; n < this.cannonsRight.Length; n++)
			{
				// Side cannons get an array the length of their own side, with one slot each,
				// while top and bottom still share fixed slots of 12.
				this.cannonsRight[n].firePatteren = new bool[this.cannonsRight.Length];
				this.cannonsRight[n].firePatteren[n] = true;
				this.cannonsLeft[n].firePatteren = new bool[this.cannonsLeft.Length];
				this.cannonsLeft[n].firePatteren[n] = true;
			}
			result = 19f;
		}
		else
		{
			for (int i = 0; i < this.cannonsTop.Length; i++)
			{
				// Each side fires in two adjacent slots of 12.
				this.cannonsTop[i].firePatteren = new bool[12];
				this.cannonsTop[i].firePatteren[1] = true;
				this.cannonsTop[i].firePatteren[2] = true;
				this.cannonsBot[i].firePatteren = new bool[12];
				this.cannonsBot[i].firePatteren[7] = true;
				this.cannonsBot[i].firePatteren[8] = true;
			}
			for (int j = 0; j < this.cannonsRight.Length; j++)
			{
				this.cannonsRight[j].firePatteren = new bool[12];
				this.cannonsRight[j].firePatteren[4] = true;
				this.cannonsRight[j].firePatteren[5] = true;
				this.cannonsLeft[j].firePatteren = new bool[12];
				this.cannonsLeft[j].firePatteren[10] = true;
				this.cannonsLeft[j].firePatteren[11] = true;
			}
			result = 24f;
		}
		return result;
	}

	private void OnTriggerEnter2D(Collider2D other)
	{
		// Shielded path. Only Collectable colliders count here: the parent pinball is removed from
		// the list and destroyed, and HitByPinball is restarted.
		if (this.isDamagedThisFrame || !this.damageCollider.activeSelf)
		{
			if (other.CompareTag("Collectable"))
			{
				this.spawnedPinballs.Remove(other.transform.parent.gameObject);
				other.GetComponentInParent<PinBall>().DestroyPinball();
				base.StopCoroutine("HitByPinball");
				base.StartCoroutine("HitByPinball");
			}
			return;
		}
		// Once the window's allowance is spent, further hits are ignored.
		if (this.maxDamageThisCycle <= 0f)
		{
			return;
		}
		this.isDamagedThisFrame = true;
		if (other.CompareTag("PlayerProjectile") || other.CompareTag("PlayerProjectileRanged"))
		{
			float damage = other.GetComponent<PlayerDamage>().ReturnDamage(base.transform.position).x;
			if (GameManager.instance.runSettings.currentRelics.Contains(4))
			{
				damage *= 1f + GameManager.instance.GetRelicValue(4) * 0.01f;
			}
			// Damage IDs 21 and 23 double the damage, applied after any relic 4 percentage bonus.
			if (GameManager.instance.CheckDamageID(other.GetComponent<PlayerDamage>().damageID, 21) || GameManager.instance.CheckDamageID(other.GetComponent<PlayerDamage>().damageID, 23))
			{
				damage *= 2f;
			}
			this.maxDamageThisCycle -= damage;
			this.health -= damage;
			// Refunds any overshoot, so a single hit never takes more than the remaining
			// allowance. For example, with 50 allowed and 80 dealt, health drops by 80, then rises
			// by 30, for a net loss of 50.
			if (this.maxDamageThisCycle < 0f)
			{
				this.health -= this.maxDamageThisCycle;
				if (GameManager.instance.runSettings.currentRelics.Contains(227))
				{
					GameManager.instance.procketRelics.RelicProcked(227, 2f);
				}
			}
			// With relic 257, health falling below half switches to phase two once, swapping both
			// the boss and pillar looks.
			if (GameManager.instance.runSettings.currentRelics.Contains(257) && this.health / this.maxHealth < 0.5f && this.currentPhase == 0)
			{
				this.currentPhase = 1;
				UnityEngine.Object.Instantiate<GameObject>(this.phaseChangeExplosion, base.transform.position + Vector3.up * 0.5f, Quaternion.identity);
				this.materialBase = this.materialPhaseTwo;
				this.sprite.material = this.materialPhaseTwo;
				for (int i = 0; i < this.pinballPillars.Length; i++)
				{
					this.pinballPillars[i].sprite.material = this.pillarMaterialPhaseTwo;
					this.pinballPillars[i].bulletPrefab = this.pillarBulletPhaseTwo;
				}
			}
			if (this.health <= 0f)
			{
				this.health = 0f;
				// StopAllCoroutines cancels every attack loop before Death runs alone.
				base.StopAllCoroutines();
				base.StartCoroutine("Death");
			}
			base.StopCoroutine("FlashInum");
			base.StartCoroutine("FlashInum");
			return;
		}
		// Only reached by colliders that are not player projectiles, so they do not leave the boss
		// shielded.
		this.isDamagedThisFrame = false;
	}

	private float GetHealthLostFraction()
	{
		// Equals 0 at full health and 1 at zero. For example, 300 health left of 1200 gives 0.75.
		return 1f - this.health / this.maxHealth;
	}

	private void TriggerVulnerability()
	{
		base.StartCoroutine(this.TriggerVulnerabilityInum());
	}

	private IEnumerator TriggerVulnerabilityInum()
	{
		// The allowance is full maxHealth. With relic 227 it is that relic value's percentage of
		// maxHealth, so a value of 25 allows a quarter.
		this.maxDamageThisCycle = this.maxHealth;
		if (GameManager.instance.runSettings.currentRelics.Contains(227))
		{
			this.maxDamageThisCycle = this.maxHealth * GameManager.instance.GetRelicValue(227) * 0.01f;
		}
		this.cameraController.ScreenShake(0.2f, 0.6f);
		this.progressBarAnim.SetInteger("ActionNum", 1);
		this.isDamagedThisFrame = false;
		// The window closes when the allowance runs out or after 5 seconds, whichever comes first.
		for (float exhaustedDuration = 5f; this.maxDamageThisCycle > 0f && exhaustedDuration > 0f; exhaustedDuration -= Time.deltaTime)
		{
			yield return null;
		}
		this.progressBarAnim.SetInteger("ActionNum", 2);
		// Shields the boss again. From here only pinball contacts are handled until a later window
		// clears the flag.
		this.isDamagedThisFrame = true;
		this.myAnim.SetInteger("ActionNum", 0);
		yield return new WaitForSeconds(2f);
		base.StartCoroutine("Attack2");
		yield break;
	}

	/// <summary>
	/// Shows the white material, then clears isDamagedThisFrame after one physics step to allow the
	/// next hit. It plays one of three hit sounds at a random pitch from 0.9 to 1.1, then restores
	/// materialBase after 0.1 seconds.
	/// </summary>
	private IEnumerator FlashInum()
	{
		this.sprite.material = this.materialSolidWhite;
		yield return new WaitForFixedUpdate();
		this.isDamagedThisFrame = false;
		this.audioSource.pitch = UnityEngine.Random.Range(0.9f, 1.1f);
		this.audioSource.volume = 1f;
		switch (UnityEngine.Random.Range(0, 3))
		{
		case 0:
			this.audioSource.PlayOneShot(this.hitSound1);
			break;
		case 1:
			this.audioSource.PlayOneShot(this.hitSound2);
			break;
		case 2:
			this.audioSource.PlayOneShot(this.hitSound3);
			break;
		}
		yield return new WaitForSeconds(0.1f);
		this.sprite.material = this.materialBase;
		yield break;
	}

	/// <summary>
	/// Achievements are unlocked only when isSteamBuild is set and no positive modifier is active.
	/// The collider is disabled, then explosions spawn every 0.2 seconds: 15 of them, or 50 when
	/// tutorialNum is 4 or less.
	/// </summary>
	private IEnumerator Death()
	{
		if (GameManager.instance.isSteamBuild && !GameManager.instance.runSettings.anyPositiveModifierEnabled)
		{
			GameManager.instance.steamIntegration.UnlockAchievement("ACH_DefeatBoss4");
			if (GameManager.instance.runSettings.selectedOutfitNum == 0)
			{
				GameManager.instance.steamIntegration.UnlockAchievement("ACH_WinWithOutfit1");
			}
			else if (GameManager.instance.runSettings.selectedOutfitNum == 1)
			{
				GameManager.instance.steamIntegration.UnlockAchievement("ACH_WinWithOutfit2");
			}
			else if (GameManager.instance.runSettings.selectedOutfitNum == 2)
			{
				GameManager.instance.steamIntegration.UnlockAchievement("ACH_WinWithOutfit3");
			}
		}
		this.damageCollider.GetComponent<BoxCollider2D>().enabled = false;
		int numOfExplosions = 15;
		if (GameManager.instance.saveLoad.tutorialNum <= 4)
		{
			numOfExplosions = 50;
		}
		for (int i = 0; i < numOfExplosions; i++)
		{
			Vector3 v = new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), 0f);
			UnityEngine.Object.Instantiate<GameObject>(this.explosionPrefab, base.transform.position + v + new Vector3(0f, 1.2f, 0f), Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(0, 360)));
			yield return new WaitForSeconds(0.2f);
			// Index 15 is only reached in the 50-explosion case. Indices 10 and 15 apply only when
			// tutorialNum is 4 or less, and index 12 applies whenever tutorialNum is not 4.
			if (i == 12 && GameManager.instance.saveLoad.tutorialNum != 4)
			{
				this.sprite.material = this.materialSolidWhite;
			}
			else if (i == 10 && GameManager.instance.saveLoad.tutorialNum <= 4)
			{
				UnityEngine.Object.Instantiate<GameObject>(this.gemPrefabFake, base.transform.position, Quaternion.identity);
			}
			else if (i == 15 && GameManager.instance.saveLoad.tutorialNum <= 4)
			{
				GameManager.instance.LoadLevel("CutScenes3");
			}
		}
		// When tutorialNum is exactly 4, no rewards follow and the boss object is not destroyed.
		if (GameManager.instance.saveLoad.tutorialNum == 4)
		{
			yield break;
		}
		foreach (SpriteRenderer spriteRenderer in base.GetComponentsInChildren<SpriteRenderer>())
		{
			spriteRenderer.enabled = false;
		}
		this.sprite.enabled = false;
		int value = 21;
		// Relic 45 multiplies the base currency value of 21 by its rounded value. For example, a
		// value of 2 gives 42.
		if (GameManager.instance.runSettings.currentRelics.Contains(45))
		{
			value *= Mathf.RoundToInt(GameManager.instance.GetRelicValue(45));
			GameManager.instance.procketRelics.RelicProcked(45, 2f);
		}
		GameManager.instance.GetComponent<Currency>().SpawnRandomSHAIT(value, 7);
		GameManager.instance.playerLevelManager.SpawnExperience(base.transform.position, true, false);
		// A negative entry spawns the gem at the centre. Otherwise the room is marked cleared
		// through Stairs.
		if (GameManager.instance.saveLoad.unlockedGems[3] < 0)
		{
			UnityEngine.Object.Instantiate<GameObject>(this.gemPrefab, new Vector3(0f, 0f, -0.14f), Quaternion.identity);
		}
		else
		{
			UnityEngine.Object.FindObjectOfType<Stairs>().RoomCleared();
		}
		GameManager.instance.powerUpManager.DropHealth(new Vector3(-1.5f, 0f, -0.14f), false);
		GameManager.instance.powerUpManager.DropHealth(new Vector3(1.5f, 0f, -0.14f), false);
		this.cameraController.target = GameManager.instance.playerAttack.gameObject;
		GameManager.instance.statCounter.StatChange(10, 1);
		// Ending the fight at full HP queues relic 55 as new, unless unlockedRelics already marks
		// it with 1.
		if (GameManager.instance.runSettings.playerMaxHP == GameManager.instance.runSettings.playerHealthHolder && GameManager.instance.saveLoad.unlockedRelics[55] != 1)
		{
			GameManager.instance.newStuff.Add(55);
		}
		if (!GameManager.instance.wasHitThisRoom && GameManager.instance.isSteamBuild && !GameManager.instance.runSettings.anyPositiveModifierEnabled)
		{
			GameManager.instance.steamIntegration.UnlockAchievement("ACH_DefeatBoss4NoDamage");
		}
		UnityEngine.Object.FindObjectOfType<GM_Boss4>().BossDefeated();
		UnityEngine.Object.Destroy(base.gameObject);
		yield break;
	}
}
