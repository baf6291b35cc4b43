/*
 * When the player enters its trigger, opens the gem screen for abilityNum, sets tutorialNum to 6
 * when abilityNum is 3, and destroys itself.
 */
using UnityEngine;

public class Essence : MonoBehaviour
{
    public int abilityNum;
    public Sprite shardSprite;
    public Sprite[] gemSprites;
    public SpriteRenderer spriteRenderer;

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
        {
            FindObjectOfType<GemScreen>().OpenGemScreen(abilityNum);
            if(abilityNum == 3)
            {
                GameManager.instance.saveLoad.tutorialNum = 6;
            }
            Destroy(gameObject);
        }
    }
}
