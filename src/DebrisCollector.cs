/*
 * Caps the children under this object at 200 by destroying the ones with the lowest sibling
 * indexes.
 */
using UnityEngine;

public class DebrisCollector : MonoBehaviour
{
    public int childCount;

    private void Update()
    {
        childCount = transform.childCount;
    }

    public void LimitChilds()
    {
        if (transform.childCount > 200)
        {
            // Destroy takes effect at frame end, so the indexes stay put: with 250 children,
            // indexes 0 to 49 are removed.
            for (int i = transform.childCount - 200, e = 0; i > e; e++)
            {
                Destroy(gameObject.transform.GetChild(e).gameObject);
            }
        }
    }
}
