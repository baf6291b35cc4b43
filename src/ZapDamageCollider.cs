using UnityEngine;

public class ZapDamageCollider : MonoBehaviour
{
    public PlayerDamage playerDamage;

    void Start() {
        if (GameManager.instance.runSettings.currentRelics.Contains(99)) { //Amber - Elemental resistance has been offset by ice or magic weakness
            playerDamage.damageID.Add(1);
            playerDamage.damageID.Add(2);
        }

        if (GameManager.instance.runSettings.currentRelics.Contains(232)) { //Monolith - Larger Hitboxes on all Magic Attacks
            // A relic value of 25 scales the parent by 1.25.
            transform.parent.localScale *= (GameManager.instance.GetRelicValue(232) + 100) / 100f;
            // The z scale is reset to 1 so only x and y grow.
            transform.parent.localScale = new Vector3(transform.parent.localScale.x, transform.parent.localScale.y, 1);
        }
    }
}
