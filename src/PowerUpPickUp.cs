/*
 * Animates a pickup. When notMoving is set, Start drifts it toward a random point up to 2 units
 * away per axis for about a second. PickUp stops that drift, plays the collect animation and
 * destroys the object two seconds later.
 */
using UnityEngine;
using System.Collections;

public class PowerUpPickUp : MonoBehaviour
{
    public float startSpeed;
    Animator myAnim;
    public bool isCollected;
    public bool notMoving;
    
    void Start()
    {
        myAnim = GetComponent<Animator>();
        if(notMoving)
        {
            StartCoroutine("StartSpeed");
        }
    }

    IEnumerator StartSpeed()
    {
        float time = 1f;
        var target = new Vector3(Random.Range(2f,-2f),Random.Range(2f,-2f),0f);
        target += transform.position;
        while (time > 0)
        {
            // Moving a deltaTime fraction of the remaining distance eases the motion, so the
            // pickup stops short of the target.
            transform.position = Vector3.Lerp(transform.position, target, 1 * Time.deltaTime);
            time -= Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
    }

    public void PickUp()
    {
        StopAllCoroutines();
        myAnim.SetInteger("ActionNum",2);
        StartCoroutine("DestroyDelay");
    }

    IEnumerator DestroyDelay()
    {
        yield return new WaitForSeconds(2f);
        Destroy(gameObject);
    }

}
