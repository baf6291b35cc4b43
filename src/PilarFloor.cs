/*
 * Acts as the target pad for one pillar. It spawns its own pillar at a random large walkable spot,
 * giving it the pad's sprite and the first colour of the pad's gradient. While a collider under
 * that pillar stays inside the trigger, the pad pulls it in and seals once the pillar is nearly
 * centred. Sealing stops emission, may drop coins, and stops enemy spawns and emission changes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PilarFloor : MonoBehaviour
{
    public GameObject pilarPrefab;
    public Pilar pilar;
    public Sprite shapeSprite;
    public SpriteRenderer childShape;
    public ParticleSystem particleSystem1;

    public Gradient myGradient;
    Vector3[] enemySpawnPositions = { new Vector3(-0.5f, -0.5f, 0), new Vector3(-0.5f, 0.5f, 0), new Vector3(0.5f, 0.5f, 0)};

    bool isSealed;
    
  void Start()
  {
    childShape.sprite = shapeSprite;
    GameObject pilarGO = Instantiate(pilarPrefab, GameManager.instance.GetRandomWalkableBIG(), Quaternion.identity);
    pilar = pilarGO.GetComponent<Pilar>();
    
    // This is set right after Instantiate, before the new Pilar's Start runs, so that Start copies
    // this sprite onto its renderers.
    pilar.shapeSprite = shapeSprite;
    pilar.shape.color = myGradient.colorKeys[0].color;

    var col = particleSystem1.colorOverLifetime;
    col.color = myGradient;
  }

  void OnTriggerStay2D(Collider2D other)
  {
    if(isSealed)
    {
      return;
    }

    // Matches by the parent because the trigger contact is a child collider of the pillar object.
    if(other.transform.parent.gameObject == pilar.gameObject)
    {
      float dist = Vector3.Distance(transform.position, other.transform.position);
      if(dist < 1) //attract radius
      {
        // Within 1 unit, velocity is 5 times the offset to the pad. An offset of 0.8 gives speed
        // 4, and the pull slows as the pillar nears the centre.
        other.GetComponentInParent<Rigidbody2D>().velocity = (transform.position - other.transform.parent.position) * 5;
        if(dist < 0.1) // success
        {
          other.GetComponentInParent<Pilar>().TargetReached(transform.position);
          other.GetComponentInParent<Rigidbody2D>().velocity = Vector3.zero;
          isSealed = true;
          var em = particleSystem1.emission;
          em.enabled = false;
          SpawnCoins();
        }
      }
    }
  }

  private void SpawnCoins()
  {
    // The int overload excludes 3, giving -2 to 2. Only 1 or 2 spawn coins, so 2 of 5 outcomes
    // drop any.
    int coinWithIndex = Random.Range(-2, 3);
    if(coinWithIndex > 0)
    {
      GameManager.instance.GetComponent<Currency>().SpawnCoins(transform.position + new Vector3(0, -0.5f, 0), coinWithIndex);
    }
  }

  public void SpawnEnemies()
  {
    if(!isSealed)
    {
      StartCoroutine(SpawnEnemiesIenum());
    }
  }

  IEnumerator SpawnEnemiesIenum()
  {
    for (int i = 0; i < 3; i++)
    {
      // Spawns three enemies at fixed corner offsets around the pad, 0.2 s apart.
      GameManager.instance.SpawnRandomEnemy(enemySpawnPositions[i] + transform.position);
      yield return new WaitForSeconds(0.2f);
    }
    
  }

  public void EnableEmission()
  {
    // Once sealed, the pad ignores emission toggles from PilarGM and stays dark.
    if(isSealed)
    {
      return;
    }

    var em = particleSystem1.emission;
    em.enabled = true;
  }

  public void DissableEmission()
  {
    if(isSealed)
    {
      return;
    }

    var em = particleSystem1.emission;
    em.enabled = false;
  }
}
