/*
 * A relic lying in the level that the player can take. StartCall sets its sprite, description and
 * rarity outline from GameManager data. Touching the relic shows the shared relic info cloud and
 * marks a decision in progress, and leaving clears both. Pressing confirm while touching adds the
 * relic to the run and removes the pickup.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;

public class RelicPickup : MonoBehaviour
{
    [SerializeField] SpriteRenderer sprite;

    public int relicID;
    bool isSelected;
    public bool isCursed;
    string relicDescription;

    [SerializeField] Color[] rarityColors;
    [SerializeField] SpriteOutline spriteOutline;

    public InputActionReference confirmAction;

    bool isGained;

    void Start()
    {
        StartCall();
    }

    public void StartCall()
    {
        if(isCursed)
        {
            // Records the curse per relic ID in the run settings; this code only ever sets the
            // flag, never clears it.
            GameManager.instance.runSettings.isRelicCursed[relicID] = true;
        }

        sprite.sprite = GameManager.instance.GetRelicSprite(relicID);

        var relicTexts = GameManager.instance.GetRelicTexts(relicID);
        // Text 0 becomes a green name line above text 1, and text 2 is read below as a rarity
        // string.
        relicDescription = "<color=#9EF05B>" + relicTexts[0] + "</color>" + "\n" + relicTexts[1];

        // The string must match exactly: the four cases pick rarityColors 0 to 3, while for
        // example "0.50" falls to default and leaves the outline color unchanged.
        switch(relicTexts[2])
        {
            case "2":
                spriteOutline.OutlineColor = rarityColors[0];
                break;

            case "0.5":
                spriteOutline.OutlineColor = rarityColors[1];
                break;

            case "0.25":
                spriteOutline.OutlineColor = rarityColors[2];
                break;

            case "0.1":
                spriteOutline.OutlineColor = rarityColors[3];
                break;

            default:
                break;

        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if(other.CompareTag("Player"))
        {
            var relicTexts = GameManager.instance.GetRelicTexts(relicID);
            // Rebuilt on each entry and sent to the shared cloud, which then follows this object.
            relicDescription = "<color=#9EF05B>" + relicTexts[0] + "</color>" + "\n" + relicTexts[1];

            GameManager.instance.relicInfoTextCloud.target = gameObject;
            GameManager.instance.relicInfoTextCloud.gameObject.SetActive(true);
            GameManager.instance.relicInfoTextCloud.text.text = relicDescription;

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
        // Each press while the player overlaps starts a new coroutine; isGained keeps repeated
        // presses from adding the relic twice.
        if(confirmAction.action.WasPressedThisFrame())
        {
            if(isSelected)
            {
                StartCoroutine(ConfirmSelection());
            }
        }
    }

    IEnumerator ConfirmSelection()
    {
        yield return new WaitForEndOfFrame();

        if (isGained)
        {
            yield break;
        }

        isGained = true;

        GameManager.instance.runSettings.currentRelics.Add(relicID);
        GameManager.instance.OnPickUpRelics(relicID);
        GameManager.instance.powerUpManager.PlayRelicGainedSound();

        Instantiate(GameManager.instance.powerUpManager.positivePuff, transform.position, Quaternion.identity);

        GameManager.instance.isMakingDecision = false;
        GameManager.instance.relicInfoTextCloud.gameObject.SetActive(false);

        Destroy(gameObject);
    }
}
