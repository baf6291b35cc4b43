/*
 * Moves the player from the "Move" input action during each physics step. Movement runs only when
 * no attack is active, canMove is true and the player is not dodging. CalculateMoveSpeed builds
 * moveSpeed from a base of 6 plus outfit and relic modifiers; Start calls it, and later changes
 * take effect only when it is called again. Movement also updates the walk animation, facing and
 * looking-up flag.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class PlayerMovement : MonoBehaviour
{
    Rigidbody2D body2D;
    public float moveSpeed = 6;
    Animator myAnim;
    PlayerAttack playerAttack;
    PlayerInput playerInput;
    void Start()
    {
        body2D = GetComponent<Rigidbody2D>();
        myAnim = GetComponent<Animator>();
        playerAttack = GetComponent<PlayerAttack>();
        playerInput = GameManager.instance.playerInput;
        CalculateMoveSpeed();
    }

    public void CalculateMoveSpeed()
    {
        moveSpeed = 6;
        if (GameManager.instance.runSettings.selectedOutfitNum == 1)
        {
            // Outfit 1 adds 1 speed per level of extraUpgrades[2].
            moveSpeed += GameManager.instance.runSettings.extraUpgrades[2] * 1;
        }
        if (GameManager.instance.runSettings.currentRelics.Contains(169))
        {
            moveSpeed *= 1 + GameManager.instance.GetRelicValue(169) * 0.01f;
        }

        if (GameManager.instance.runSettings.currentRelics.Contains(177))
        {
            moveSpeed *= 0.7f;
        }

        if (GameManager.instance.runSettings.currentRelics.Contains(210))
        {
            moveSpeed *= 1f - GameManager.instance.GetRelicValue(210) * 0.01f;
        }
        if (GameManager.instance.runSettings.currentRelics.Contains(168))
        {
            // Takes 0.2% speed off per coin, capped at 40%. 100 coins give 20%, and the cap is
            // reached at 200 coins.
            moveSpeed -= moveSpeed * Mathf.Clamp(GameManager.instance.runSettings.coins * 0.002f, 0, 0.4f);
        }
    }
    void FixedUpdate()
    {
        if (playerAttack.attackState == 0 && playerAttack.canMove == true && playerAttack.isDodging == false)
        {
            Movement();
        }
    }
    private void Movement()
    {
        // Frost scales speed down by up to 90%. A frost of 1 leaves 10% of moveSpeed.
        float speed = moveSpeed - moveSpeed * GameManager.instance.playerHealth.currentFrost * 0.9f;

        // Dead zone: stick input with magnitude 0.35 or less stops the player immediately.
        if (playerInput.actions["Move"].ReadValue<Vector2>().magnitude <= 0.35f)
        {
            body2D.velocity = Vector2.zero;
        }
        else
        {
            body2D.velocity = (playerInput.actions["Move"].ReadValue<Vector2>() * Time.fixedDeltaTime).normalized;
            // Normalising to length 100 and then clamping to speed gives a velocity of exactly
            // speed, so analog stick magnitude does not affect pace.
            body2D.velocity = body2D.velocity.normalized * 100;
            body2D.velocity = Vector3.ClampMagnitude(body2D.velocity, speed);
        }

        // During the hero landing the velocity is still set, but animation and facing are left
        // alone.
        if (playerAttack.isHeroLandingInTheAir)
        {
            return;
        }
        if (body2D.velocity.magnitude >= 0.1)
        {
            myAnim.SetInteger("ActionNum", 1);
            if (body2D.velocity.x < 0)
            {
                transform.localScale = new Vector3(-1, 1, 1);
            }
            else if (body2D.velocity.x > 0)
            {
                transform.localScale = new Vector3(1, 1, 1);
            }

            // Looking up when y exceeds |x| - 0.35 on the unit direction. Straight right gives -1,
            // so false; diagonal up-right gives 0, so true.
            if (body2D.velocity.normalized.y - Mathf.Abs(body2D.velocity.normalized.x) > -0.35f)
            {
                myAnim.SetBool("IsLookingUp", true);
            }
            else
            {
                myAnim.SetBool("IsLookingUp", false);
            }
        }
        else
        {
            myAnim.SetInteger("ActionNum", 0);
        }
    }
}
