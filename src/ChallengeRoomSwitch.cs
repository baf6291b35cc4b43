/*
 * Lets the player pick a gold-challenge option by standing on this switch. Entering shows the
 * switch's description in the shared info bubble and flags a decision in progress, and leaving
 * hides it again. A confirm press while inside sends switchNum to the challenge manager.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class ChallengeRoomSwitch : MonoBehaviour
{
    public int switchNum;
    [SerializeField] private GM_GoldChallenge goldChallengeGM;
    [SerializeField] private GameObject infoBubbleTarget;
    bool isSelected;
    public Animator myAnim;

    public InputActionReference confirmAction;

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
        {
            GameManager.instance.relicInfoTextCloud.target = infoBubbleTarget;
            GameManager.instance.relicInfoTextCloud.gameObject.SetActive(true);
            GameManager.instance.relicInfoTextCloud.text.text = goldChallengeGM.GetSwitchDescription(switchNum);
            GameManager.instance.isMakingDecision = true;
            isSelected = true;
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
        {
            GameManager.instance.relicInfoTextCloud.gameObject.SetActive(false);
            GameManager.instance.isMakingDecision = false;
            isSelected = false;
        }
    }

    private void Update()
    {
        // isSelected limits confirmation to the switch the player is standing in.
        if (confirmAction.action.WasPressedThisFrame() && isSelected)
        {
            goldChallengeGM.ConfirmSelection(switchNum);
        }
    }
}
