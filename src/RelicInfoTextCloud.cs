/*
 * Places a tooltip cloud over a world object by converting the object's position to screen space
 * with the main camera. Start registers the cloud with GameManager as either the general cloud or
 * the relic cloud. OnEnable snaps it to the target, and Update then eases it there each frame
 * unless moveOnce is set.
 */
using TMPro;
using UnityEngine;

public class RelicInfoTextCloud : MonoBehaviour
{
    public GameObject target;
    public TextMeshProUGUI text;
    public TextMeshProUGUI votesText;
    public RectTransform rectTransform;
    public bool isGeneralInfoCloud;
    public bool moveOnce;

    void Start()
    {
        if(isGeneralInfoCloud)
        {
            GameManager.instance.generalInfoTextCloud = this;
        }

        else
        {
            GameManager.instance.relicInfoTextCloud = this;
        }
    }

    void OnEnable()
    {
        if(target != null)
        {
            Vector3 pos = Camera.main.WorldToScreenPoint(target.transform.position);

            rectTransform.position = pos;            
        }
    }

    private void Update()
    {
        if(target != null)
        {
            if(!moveOnce)
            {
                Vector3 pos = Camera.main.WorldToScreenPoint(target.transform.position);

                // Covers 10 * deltaTime of the gap per frame, so the cloud trails a moving target.
                rectTransform.position = Vector3.Lerp(rectTransform.position, pos, 10 * Time.deltaTime);
            }            
        }
    }

    /// <summary>
    /// Assumes target is set; unlike Update, this method does not check for null.
    /// </summary>
    public void UpdatePosition()
    {
        Vector3 pos = Camera.main.WorldToScreenPoint(target.transform.position);

        rectTransform.position = pos;
    }
}
