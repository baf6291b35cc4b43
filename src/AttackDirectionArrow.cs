/*
 * Clears the arrow's sprite on each enable and tints it with the saved opacity setting.
 */
using TMPro;
using UnityEngine;

public class AttackDirectionArrow : MonoBehaviour
{
    [SerializeField] private SpriteRenderer sprite;

    private void OnEnable()
    {
        sprite.sprite = null;

        if(PlayerPrefs.HasKey("EnemyAttackIndicatorOpacity"))
        {
            // The saved value is scaled by 0.1, so a setting of 5 gives alpha 0.5.
            sprite.color = new Color(1f, 1f, 1f, 0.1f * PlayerPrefs.GetInt("EnemyAttackIndicatorOpacity"));
        }
    }

}
