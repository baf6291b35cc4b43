/*
 * A cleric enemy that walks to a random spot, then stands and aims a revive beam at the scene's
 * Boss2 until it dies. Start sets up the path target and launches ExecuteAttack; CustomDeath turns
 * the beam off and clears the revive flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ClericBoss2 : EnemyBase
{
    public ParticleSystem reviveBeam;
    public ParticleSeek particleSeek;

    float abilityCoolDown;

    bool doneReviving = true;
    public GameObject randomPosition;

    EnemyBase enemy;

    public GameObject bossObject;

    private void Start()
    {
		bossObject = FindObjectOfType<Boss2>().gameObject;

		StartCall();

		// Replaces the prefab reference with the spawned instance, which the pathfinding then
		// follows.
		randomPosition = Instantiate(randomPosition, GameManager.instance.GetRandomWalkableSMALL(), Quaternion.identity);
		destinationSetter.target = randomPosition.transform;

		StartCoroutine(ExecuteAttack());
    }

    private void Update()
    {
        if (isAlive)
        {
            UpdateLocalScaleHealthSlider();
        }
    }

    IEnumerator ExecuteAttack()
    {
		yield return new WaitForSeconds(1.5f);

		aiPath.canMove = false;
		isMidAttack = true;

		enemy = this;

		enemy.isBeingRevived = true;
		doneReviving = false;

		float dx = transform.position.x - bossObject.transform.position.x;

		bool lookRight = true;
		// dx >= 0 means the cleric is to the right of the boss, so it faces left toward it.
		if (dx >= 0)
        {
			lookRight = false;
        }
        else
        {
			lookRight = true;

		}

		LocalScale(lookRight);

		myAnim.SetInteger("ActionNum", 2);

		body2D.velocity = Vector3.zero;

		var em = reviveBeam.emission;
		em.enabled = true;

		particleSeek.target = bossObject.transform;

		// The beam stays on until isAlive turns false, checked at the end of each frame.
		while (isAlive)
        {
			yield return new WaitForEndOfFrame();
        }

		em.enabled = false;
	}

	public void CustomDeath()
	{
		if (attackCoroutine != null)
		{
			StopCoroutine(attackCoroutine);
		}

		myAnim.SetInteger("ActionNum", 10);

		var em = reviveBeam.emission;
		em.enabled = false;

		if (enemy != null)
		{
			enemy.isBeingRevived = false;
		}

		doneReviving = true;
	}
}
