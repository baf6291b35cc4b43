/*
 * A breakable crystal that starts with a random sprite and random mirroring, and 80 HP. It can
 * spawn a random enemy when asked. Player projectiles wear down its HP. When HP reaches zero it
 * plays its break animation and, unless it is a tutorial crystal, reports to GM_Crystals and may
 * drop coins.
 */
using System;
using System.Collections;
using UnityEngine;

public class Crystal : MonoBehaviour
{
	private void Start()
	{
		this.myAnim = base.GetComponent<Animator>();
		this.HP = 80f;
		// Remembers the starting child count, so Hit can find a child added later at that index.
		this.numOfChilds = base.transform.childCount;
		int spriteIndex = UnityEngine.Random.Range(0, this.baseSprite.Length);
		this.sprite.sprite = this.baseSprite[spriteIndex];
		float x = 1f;
		if (UnityEngine.Random.Range(0f, 1f) < 0.5f)
		{
			x = -1f;
		}
		this.sprite.transform.localScale = new Vector3(x, 1f, 1f);
	}

	public void SpawnEnemy()
	{
		if (!this.isDestroyed)
		{
			base.StartCoroutine("SpawnIEnum");
		}
	}

	private IEnumerator SpawnIEnum()
	{
		this.myAnim.SetInteger("ActionNum", 2);
		yield return new WaitForSeconds(0.2f);
		this.myAnim.SetInteger("ActionNum", 0);
		GameManager.instance.SpawnRandomEnemy(base.transform.position, null);
		yield break;
	}

	private void OnTriggerEnter2D(Collider2D other)
	{
		if (other.CompareTag("PlayerProjectile") || other.CompareTag("PlayerProjectileRanged"))
		{
			if (this.isDestroyed)
			{
				return;
			}
			// Starting Hit before subtracting HP is safe because Hit checks HP only after its
			// first yield, by which time this hit has been counted.
			base.StopCoroutine("Hit");
			base.StartCoroutine("Hit");
			float damageMultiplier = 1f;
			if (GameManager.instance.runSettings.currentRelics.Contains(31))
			{
				// Relic 31 replaces the multiplier instead of adding to it.
				damageMultiplier = GameManager.instance.GetRelicValue(31);
			}
			this.HP -= damageMultiplier * other.GetComponent<PlayerDamage>().ReturnDamage(base.transform.position).x;
		}
	}

	private IEnumerator Hit()
	{
		if (base.transform.childCount > this.numOfChilds)
		{
			base.transform.GetChild(this.numOfChilds).GetComponent<Animator>().SetInteger("ActionNum", 1);
		}
		// A hit cancels an enemy spawn that is still waiting.
		base.StopCoroutine("SpawnIEnum");
		this.myAnim.SetInteger("ActionNum", 1);
		yield return new WaitForEndOfFrame();
		this.myAnim.SetInteger("ActionNum", 0);
		if (this.HP <= 0f)
		{
			this.myAnim.SetInteger("ActionNum", 3);
			this.isDestroyed = true;
			if (!this.isTutorialCrystal)
			{
				base.GetComponentInParent<GM_Crystals>().CrystalDestroyed(base.transform.position);
				// The upper bound is exclusive, so the results run from −4 to 2. Coins drop only
				// on 1 or 2, which is 2 of 7 outcomes.
				int coinAmount = UnityEngine.Random.Range(-4, 3);
				if (coinAmount > 0)
				{
					GameManager.instance.GetComponent<Currency>().SpawnCoins(base.transform.position, coinAmount);
				}
				GameManager.instance.statCounter.StatChange(57, 1);
			}
		}
		yield break;
	}

	public GameObject[] enemies;

	private Animator myAnim;

	public float HP;

	public bool isDestroyed;

	public bool isTutorialCrystal;

	private int numOfChilds;

	public Sprite[] baseSprite;

	public SpriteRenderer sprite;
}
