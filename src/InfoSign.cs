/*
 * While the player stands in this trigger, the shared info text cloud targets this sign and shows
 * its infoText localized; leaving hides the cloud.
 */
using Assets.SimpleLocalization;
using UnityEngine;

public class InfoSign : MonoBehaviour
{
    [SerializeField][TextArea(3, 5)] private string infoText;
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
        {
            GameManager.instance.generalInfoTextCloud.target = this.gameObject;
            GameManager.instance.generalInfoTextCloud.gameObject.SetActive(true);
            // infoText is used as a key for LocalizationManager.Localize, not shown as typed.
            GameManager.instance.generalInfoTextCloud.text.text = LocalizationManager.Localize(infoText);
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
        {
            GameManager.instance.generalInfoTextCloud.gameObject.SetActive(false);
        }
    }
}
