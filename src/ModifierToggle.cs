/*
 * Draws one slot in the modifiers menu and passes its pointer events to the owning ModifiersMenu,
 * tagged with this slot's itemPosId and, on click, its modifierID.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ModifierToggle : MonoBehaviour
{
    public Image image;
    public Image relicImageFront;
    public Image selectedImage;
    public TextMeshProUGUI scoreText;
    public ModifiersMenu menu;
    public Sprite modifierSmallOutline;
    public int modifierID;
    public int itemPosId;

    /// <summary>
    /// A truthy relicImage swaps the background to the small outline and shows the relic in front.
    /// Locked slots get a grey, translucent front (alpha 80 of 255) and "??" text, then return
    /// before the score and selection colours are touched. A score of -1000 or lower, or a missing
    /// scoreText, leaves the text as it was.
    /// </summary>
    public void UpdateImagesAndText(Sprite relicImage, int scoreNum, bool isUnlocked, bool isActivated)
    {
        if (relicImage)
        {
            image.sprite = modifierSmallOutline;
            relicImageFront.sprite = relicImage;
        }

        if (isUnlocked == false)
        {
            relicImageFront.color = new Color32(135, 135, 135, 80);
            scoreText.text = "??";
            return;
        }

        if (scoreText && scoreNum > -1000)
        {
            scoreText.text = scoreNum.ToString();
        }

        if (isActivated == true)
        {
            scoreText.color = Color.white;
            selectedImage.color = new Color32(255, 255, 255, 255);
        }
        else
        {
            scoreText.color = new Color32(87, 59, 59, 255);
            selectedImage.color = new Color32(87, 59, 59, 255);
        }
    }

    public void PointerEnter()
    {
        menu.TogglePointerEnter(transform, itemPosId);
    }

    public void PointerExit()
    {
        menu.TogglePointerExit();
    }

    public void PointerClick()
    {
        menu.TogglePointerClick(modifierID, itemPosId);
    }
}
