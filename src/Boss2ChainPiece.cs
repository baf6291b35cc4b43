/*
 * Runs a chain piece in a Boss2 fight. After four seconds a target indicator is attached to it. On
 * player contact the piece drifts to the boss, reports itself through ChainPieceCollected and
 * destroys itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Boss2ChainPiece : MonoBehaviour
{
    private Boss2 boss2;
    public GameObject targetIndicator;
    public AudioClip collectedSound;
    public AudioSource audioSource;

    /// <summary>
    /// Set on first player contact so a second trigger cannot start another pull.
    /// </summary>
    private bool wasPickedUp;
    // Start is called before the first frame update
    void Start()
    {
        boss2 = FindObjectOfType<Boss2>();
        wasPickedUp = false;

        StartCoroutine("SpawnTargetIndicatorDelay");
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if(wasPickedUp)
        {
            return;
        }

        if(other.CompareTag("Player"))
        {
            wasPickedUp = true;
            StartCoroutine(ChainTowardsBoss());
        }
    }

    private IEnumerator ChainTowardsBoss()
    {
        // Stopping by name works because Start launched this coroutine by its string name.
        StopCoroutine("SpawnTargetIndicatorDelay");
        audioSource.PlayOneShot(collectedSound);

        // The indicator exists only if the piece was picked up after the four-second delay.
        if(targetIndicator != null)
        {
            Destroy(targetIndicator);
        }

        while (Vector3.Distance(transform.position, boss2.transform.position) > 1f)
        {
            // Each physics step covers fixedDeltaTime × 2 of the remaining distance, e.g. 4% with
            // a 0.02 s step, until within one unit of the boss.
            transform.position = Vector3.Lerp(transform.position, boss2.transform.position, Time.fixedDeltaTime * 2f);
            yield return new WaitForFixedUpdate();
        }

        boss2.ChainPieceCollected();
        Destroy(gameObject);
    }

    private IEnumerator SpawnTargetIndicatorDelay()
    {
        yield return new WaitForSeconds(4f);
        // Places the indicator 0.125 above the piece and passes the "PowerUp" child; one frame
        // later it is looked up among this object's children.
        GameManager.instance.SetTargetIndicator(transform.position + Vector3.up * 0.125f, transform.Find("PowerUp").transform);
        yield return new WaitForEndOfFrame();
        targetIndicator = GetComponentInChildren<DestroyDelay>().gameObject;
        // Halts the indicator's DestroyDelay coroutines; after a further second its Animator is
        // disabled.
        targetIndicator.GetComponent<DestroyDelay>().StopAllCoroutines();

        yield return new WaitForSeconds(1f);
        targetIndicator.GetComponent<Animator>().enabled = false;
    }

}
