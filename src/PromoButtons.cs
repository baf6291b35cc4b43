/*
 * Button handlers that open two external web pages in the default browser through
 * Application.OpenURL.
 */
using UnityEngine;

public class PromoButtons : MonoBehaviour
{
    public void Wishlist()
    {
        Application.OpenURL("https://store.steampowered.com/app/YOUR_APP_ID/NecroBouncer/");
    }

    public void Discord()
    {
        Application.OpenURL("https://community.example/invite");
    }
}
