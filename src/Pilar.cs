/*
 * Drives a pushable pillar that player attacks knock around until its matching floor pad pulls it
 * in. Each valid hit sets the pillar's velocity from the hit damage, pointed away from the player
 * or the projectile. PilarFloor calls TargetReached to fix the pillar in place and report the seal
 * to PilarGM. PilarGM calls LockMovement and UnlockMovement around its enemy waves. Update links
 * the rolling sound's volume to speed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Pilar : MonoBehaviour
{
    Rigidbody2D rb2D;
    public Sprite shapeSprite;
    public SpriteRenderer shape;
    public SpriteRenderer shapeBack;

    public BoxCollider2D boxCollider;
    List<Collider2D> colliders = new List<Collider2D>();

    Animator myAnim;
    PilarGM pilarGM;
    bool isTargetReached;
    public GameObject player;

    public bool isLocked;
    public AudioSource audioSource;

  void Start()
  {
    rb2D = GetComponent<Rigidbody2D>();
    myAnim = GetComponent<Animator>();
    pilarGM = FindObjectOfType<PilarGM>();
    player = FindObjectOfType<PlayerMovement>().gameObject;

    shape.sprite = shapeSprite;
    shapeBack.sprite = shapeSprite;
  }

  private void Update()
  {
    if(rb2D.velocity.x + rb2D.velocity.y != 0)
    {
      audioSource.enabled = true;
      // Volume is speed divided by 10, so the minimum knock speed of 7 plays at 0.7.
      audioSource.volume = rb2D.velocity.magnitude / 10;
    }
    else
    {
      audioSource.enabled = false;
    }
  }

  void OnTriggerEnter2D(Collider2D other)
  {
    if (isLocked || isTargetReached)
    {
      return;
    }

    float dmg = 0f;

    if (other.CompareTag("PlayerProjectile") || other.CompareTag("PlayerProjectileRanged")) 
    {
      PlayerDamage pd = other.GetComponent<PlayerDamage>();
      // A hit is ignored when CheckDamageID returns true for its damageID, or when the same
      // collider already hit within the last 0.15 s. That cooldown is tracked in colliders by
      // Collider2DCooldown.
      if(GameManager.instance.CheckDamageID(pd.damageID, 20) || colliders.Contains(other))
      {
        return;
      }

      StartCoroutine(Collider2DCooldown(other));
      dmg = other.GetComponent<PlayerDamage>().ReturnDamage(transform.position).x;
      if(GameManager.instance.runSettings.currentRelics.Contains(31))
      {
        dmg *= GameManager.instance.GetRelicValue(31);
      }

      // Melee projectiles, and ranged ones fired from within 2.5 units of the player, push the
      // pillar straight away from the player. Other ranged hits push it away from the projectile's
      // parent.
      if(other.CompareTag("PlayerProjectile") || Vector2.Distance(transform.position + Vector3.up * 0.5f, GameManager.instance.playerAttack.transform.position) < 2.5f)
      {
        // Speed is damage divided by 1.5·(progression·9+1). At progression 0, a 15-damage hit
        // gives 15 / 1.5 = 10.
        rb2D.velocity = ((transform.position - player.transform.position).normalized) * (dmg / (1.5f * (GameManager.instance.GetDungeonProgression() * 9 + 1)));
      }
      else
      {
        rb2D.velocity = ((transform.position - other.transform.parent.position).normalized) * (dmg / (1.5f * (GameManager.instance.GetDungeonProgression() * 9 + 1)));
      }

      // Keeps the knock speed between 7 and 22. A speed of 3 becomes 7 and 30 becomes 22. A zero
      // vector stays zero, because its normalized form is zero.
      rb2D.velocity = ClampMagnitudeMinMax(rb2D.velocity, 22, 7);
      StartCoroutine(PilarHit());
    }
  }

  IEnumerator Collider2DCooldown(Collider2D other)
  {
    colliders.Add(other);
    yield return new WaitForSeconds(0.15f);
    colliders.Remove(other);
  }

  /// <summary>
  /// Note the argument order: max comes before min. Squared lengths are compared, so no square root
  /// is taken unless the vector is rescaled.
  /// </summary>
  Vector3 ClampMagnitudeMinMax (Vector3 v, float max, float min) 
  {
      Double sm = v.sqrMagnitude;

      if(sm > (Double)max * (Double)max)
      {
        return v.normalized * max;
      }
      else if(sm < (Double)min * (Double)min)
      {
				return v.normalized * min;
			}
      
			return v;
  }

  IEnumerator PilarHit()
  {
    myAnim.SetInteger("ActionNum", 1);
    yield return new WaitForEndOfFrame();
    myAnim.SetInteger("ActionNum", 0);
  }

  public void TargetReached(Vector3 endPosition)
  {
    isLocked = true;
    transform.position = endPosition;
    rb2D.velocity = Vector3.zero;
    rb2D.isKinematic = true;
    boxCollider.enabled = false;
    isTargetReached = true;
    pilarGM.SealClosed(transform.position);
    myAnim.SetInteger("ActionNum", 2);
    // For 10 frames, the pillar is pinned again at the pad, which cancels any velocity left from
    // this frame's physics or from the pad's pull.
    StartCoroutine(TargetReachedFrameDelayStop(endPosition));
  }

  IEnumerator TargetReachedFrameDelayStop(Vector3 endPosition)
  {
    for(int i = 0; i < 10; i++)
    {
      yield return new WaitForEndOfFrame();
      rb2D.velocity = Vector3.zero;
      transform.position = endPosition;
    }
  }

  public void LockMovement()
  {
    isLocked = true;
    // This also stops TargetReachedFrameDelayStop and any pending cooldown removals, which is why
    // colliders is emptied by hand.
    StopAllCoroutines();
    colliders.Clear();

    if(isTargetReached)
    {
      // A pillar that is already sealed and at rest keeps its sealed animation and is not switched
      // to the locked state.
      if(rb2D.velocity.magnitude == 0)
      {
        return;
      }
    }

    rb2D.velocity = Vector3.zero;
    rb2D.isKinematic = true;
    boxCollider.enabled = false;
    myAnim.SetInteger("ActionNum", 3);
  }

  public void UnlockMovement()
  {
    isLocked = false;
    // Sealed pillars stay kinematic with their collider off, so unlocking only clears the flag.
    if(isTargetReached)
    {
      return;
    }
    rb2D.isKinematic = false;
    boxCollider.enabled = true;
    myAnim.SetInteger("ActionNum", 0);
  }
}
