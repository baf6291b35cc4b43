/*
 * Runs the intro and outro of a room. On start it applies the chosen outfit, walks the player out
 * of the elevator to a fixed spot and opens the tech-tree bar. FinishUpgrading closes the bar,
 * walks the player back and loads LevelSelect. somethingIsHappening stays true while either
 * sequence runs.
 */
using System.Collections;
using UnityEngine;

public class MainMenu : MonoBehaviour
{
    [Header("PLAYER")]
    public Animator playerAnim;
    public Rigidbody2D playerBody2D;
    public SpriteRenderer playerSprite;
    public GameObject[] outfitPackages;

    [Space(10f)]
    [Header("TECH TREE")]
    public Animator barAnim;

    [Space(10f)]
    [Header("ELEVATOR")]
    public Animator elevatorAnim;

    public bool somethingIsHappening = true;







    // --ON START--
    private void Start()
    {
        StartCoroutine(RoomStart());
    }
    private void Update()
    {
        
    }

    private IEnumerator RoomStart()
    {
        int outfitNum = GameManager.instance.runSettings.selectedOutfitNum;
        playerSprite.material = GameManager.instance.playerMaterials[outfitNum];
        // Outfit 0 has no package, so outfit n turns on package n-1; for example, outfit 2 turns
        // on outfitPackages[1].
        if(outfitNum > 0)
        {
            outfitPackages[outfitNum-1].SetActive(true);
        }


        somethingIsHappening = true;

        yield return new WaitForSeconds(0.2f);

        elevatorAnim.SetInteger("ActionNum", 1);
        playerAnim.gameObject.transform.position = new Vector3(4f, -0.125f, 0f);
        playerAnim.SetInteger("ActionNum", 1);
        playerBody2D.velocity = new Vector3(-5f, 0f, 0f);
        // The player moves left by its Rigidbody velocity. The loop waits until x reaches -1.5,
        // then the player is placed exactly there, since the frame step can overshoot.
        while(playerAnim.transform.position.x > -1.5f)
        {
            yield return new WaitForEndOfFrame();
        }
        playerAnim.gameObject.transform.position = new Vector3(-1.5f, -0.125f, 0f);
        playerBody2D.velocity = Vector3.zero;
        playerAnim.SetInteger("ActionNum", 0);
        playerAnim.SetBool("IsLookingUp", true);

        yield return new WaitForSeconds(0.2f);

        barAnim.SetInteger("ActionNum", 1);

        yield return new WaitForSeconds(0.2f);
        // Only after this flag clears does the room count as idle.
        somethingIsHappening = false;
    }

    public void FinishUpgrading()
    {
        StartCoroutine(RoomEnd());
    }
    private IEnumerator RoomEnd()
    {
        somethingIsHappening = true;

        // A positive x scale faces the player right before walking back to the elevator; the scale
        // is set to -1 again on arrival.
        playerAnim.gameObject.transform.localScale = new Vector3(1f, 1f,1f);
        barAnim.SetInteger("ActionNum", 0);


        yield return new WaitForSeconds(0.5f);
        playerAnim.SetInteger("ActionNum", 1);
        playerAnim.SetBool("IsLookingUp", false);
        playerBody2D.velocity = new Vector3(5f, 0f, 0f);
        // The player walks right at 5 units per second until x reaches 4, which matches where the
        // intro placed the player.
        while(playerAnim.gameObject.transform.position.x < 4f)
        {
            yield return new WaitForEndOfFrame();
        }
        playerBody2D.velocity = Vector3.zero;
        playerAnim.SetInteger("ActionNum", 0);
        playerAnim.SetBool("IsLookingUp", true);
        playerAnim.gameObject.transform.localScale = new Vector3(-1f, 1f, 1f);
        elevatorAnim.SetInteger("ActionNum", 0);

        // The scene change comes last, after the elevator animation has been reset.
        GameManager.instance.LoadLevel("LevelSelect");
    }
}
