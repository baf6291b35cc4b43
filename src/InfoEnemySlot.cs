/*
 * Shows an enemy entry in an info panel. It cycles the enemy's sprite frames on a fixed-step
 * timer, and on request sets the rank material and the base HP text for one of three ranks.
 */
using UnityEngine;
using UnityEngine.UI;

public class InfoEnemySlot : MonoBehaviour
{
    public int unlockCheck;

    [Space(10f)]
    [Header("ANIMATION")]
    public Sprite[] animationFrames;
    public float animationSpeed;

    [Space(10f)]
    [Header("Objects")]
    public Image enemyImage;
    public Text[] textThings; // 0 = name, 1 = stats
    public GameObject description;

    [Space(10f)]
    [Header("Ranks")]
    public Material[] rankMaterials;
    public string[] baseHPs;

    private int frameNum;
    private float frameTimeHolder;



    // --ON START--
    private void Start()
    {
        
    }
    public void ChangeRank(int rank)
    {
        // Rank 1 uses index 0 and rank 2 uses index 1; any other value, 0 or 5 included, falls
        // through to index 2.
        if (rank == 1)
        {
            enemyImage.material = rankMaterials[0]; 
            textThings[1].text = "BASE HP: <color=#77ff22>" + baseHPs[0] + "</color>";
        }
        else if (rank == 2)
        {
            enemyImage.material = rankMaterials[1]; 
            textThings[1].text = "BASE HP: <color=#77ff22>" + baseHPs[1] + "</color>";
        }
        else
        {
            enemyImage.material = rankMaterials[2]; 
            textThings[1].text = "BASE HP: <color=#77ff22>" + baseHPs[2] + "</color>";
        }
    }

    private void FixedUpdate()
    {
        // A step that swaps the sprite adds no time. With animationSpeed 0.04 and a fixed step of
        // 0.02, two steps reach 0.04 and the third swaps the sprite, so the sprite changes every
        // third step.
        if(frameTimeHolder >= animationSpeed)
        {
            enemyImage.sprite = animationFrames[frameNum];
            frameNum += 1;
            // The frame index wraps to 0 after the last sprite, so the animation loops.
            if (frameNum >= animationFrames.Length)
            {
                frameNum = 0;
            }
            frameTimeHolder = 0;
            Debug.Log("ChangeFrame");
        }
        else
        {
            frameTimeHolder += Time.fixedDeltaTime;
            Debug.Log("ResetTime");
        }
    }
}
