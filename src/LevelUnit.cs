/*
 * Draws one door on the level-select map from its row in GameManager's dungeonLevels.
 * UpdateDoorUnit reads the row for unitID and turns on the connection lines the row encodes. It
 * then picks up to three signs for the room type, an exclamation mark and a reward. When element 6
 * of the row is 1, it clones a stretched white line toward the next later unit whose element 6 is
 * also 1. Boss rooms, where element 3 is −2, get only the boss outline, and SelectThisDoor and
 * DeselectThisDoor only toggle the highlight outline.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;

public class LevelUnit : MonoBehaviour
{
    /// <summary>
    /// Index of this door's row in dungeonLevels, and also its index in
    /// levelSelectManager.levelUnits in the line-cloning step.
    /// </summary>
    public int unitID;

    /// <summary>
    /// Connections packed as decimal digits, one digit per linked slot, or any value above 1000 for
    /// the four odd lines; set from element 2 of the row.
    /// </summary>
    public int connectionNum;

    [Header("Door elements")]
    public GameObject[] connectionLines;
    /// <summary>
    /// Five sign slots: a single sign uses slot 2, two signs use slots 1 and 3, and three signs use
    /// slots 0, 2 and 4.
    /// </summary>
    public SpriteRenderer[] gameTypeSigns;
    public SpriteRenderer bonusOutline;
    public GameObject selectOutline;

    [Header("Images and other")]
    public Sprite[] roomTypeSprites;
    public Sprite relicSprite;
    public Sprite gemSprite;
    public Sprite questionMarkSprite;
    public Sprite exclamationMarkSprite;
    public Sprite barSprite;
    public Sprite bossRoomOutline;
    public Sprite bonusRoomOutline;

    public int[] unitArray;

    public LevelSelectManager levelSelectManager;
    public Animator myAnim;

    public void UpdateDoorUnit()
    {
        // Element 1 is the door's own slot, 2 its connections, 3 the room type (−2 boss, −1
        // unknown), 4 a flag that adds the exclamation mark, 5 the reward kind, and 6 the flag
        // checked at the end.
        unitArray = GameManager.instance.runSettings.dungeonLevels[unitID];
        if(unitArray[3] == -2)
        {
            bonusOutline.enabled = true;
            bonusOutline.sprite = bossRoomOutline;
        }
        else
        {
            List<int> activeLines = new List<int>();
            connectionNum = unitArray[2];
            if(connectionNum > 1000) //all
            {
                List<int> tempArray = new List<int>()
                {
                    1,
                    3,
                    5,
                    7,
                };
                activeLines = tempArray;
            }
            else if(connectionNum > 100) //three seperate
            {
                int numOne = Mathf.FloorToInt(connectionNum / 100) - unitArray[1] + 4;
                activeLines.Add(numOne);

                int numTwo = Mathf.FloorToInt(connectionNum % 100 / 10) - unitArray[1] + 4;
                activeLines.Add(numTwo);

                int numThree = Mathf.FloorToInt(connectionNum % 100 % 10) - unitArray[1] + 4;
                activeLines.Add(numThree);
            }
            else if(connectionNum > 10) //two
            {
                // With element 1 = 3, connectionNum 13 gives 1 − 3 + 4 = 2 and 3 − 3 + 4 = 4.
                int numOne = Mathf.FloorToInt(connectionNum / 10) - unitArray[1] + 4;
                activeLines.Add(numOne);
                
                int numTwo = Mathf.FloorToInt(connectionNum % 10) - unitArray[1] + 4;
                activeLines.Add(numTwo);
            }
            else //one
            {
                int numOne = connectionNum - unitArray[1] + 4;
                activeLines.Add(numOne);
            }

            for(int i = 0; i < activeLines.Count; i++)
            {
                // Line numbers start at 1, hence the −1 when indexing.
                connectionLines[activeLines[i]-1].SetActive(true);
            }

            // Unknown rooms show only a question mark in the middle slot, whatever elements 4 and
            // 5 hold.
            if(unitArray[3] == -1)
            {
                gameTypeSigns[2].enabled = true;
                gameTypeSigns[2].sprite = questionMarkSprite;
            }
            else
            {
                // Counts the signs to show: the room type always, plus one when element 4 is 1 and
                // one for any positive element 5.
                int roomDescriptions = 1;

                if(unitArray[4] == 1)
                {
                    roomDescriptions++;
                }
                if(unitArray[5] > 0)
                {
                    roomDescriptions++;
                }
                switch(roomDescriptions)
                {
                    case 1:
                        gameTypeSigns[2].enabled = true;
                        // Element 3 indexes roomTypeSprites directly.
                        gameTypeSigns[2].sprite = roomTypeSprites[unitArray[3]];
                        break;
                    case 2:
                        gameTypeSigns[1].enabled = true;
                        gameTypeSigns[1].sprite = roomTypeSprites[unitArray[3]];
                        
                        gameTypeSigns[3].enabled = true;
                        // With two signs, the second is the exclamation mark when element 4 is
                        // set, otherwise the reward.
                        if(unitArray[4] == 1)
                        {
                            gameTypeSigns[3].sprite = exclamationMarkSprite;
                        }
                        else
                        {
                            // Reward kind 1 shows the relic, 2 the bar, and any other positive
                            // value the gem.
                            if(unitArray[5] == 1)
                            {
                                gameTypeSigns[3].sprite = relicSprite;
                            }
                            else if(unitArray[5] == 2)
                            {
                                gameTypeSigns[3].sprite = barSprite;
                            }
                            else
                            {
                                gameTypeSigns[3].sprite = gemSprite;
                            }
                        }
                        
                        break;
                    // All three signs: room type on the left, exclamation mark in the centre,
                    // reward on the right.
                    case 3:
                        gameTypeSigns[0].enabled = true;
                        gameTypeSigns[0].sprite = roomTypeSprites[unitArray[3]];
                        gameTypeSigns[2].enabled = true;
                        gameTypeSigns[2].sprite = exclamationMarkSprite;
                        gameTypeSigns[4].enabled = true;
                        if(unitArray[5] == 1)
                        {
                            gameTypeSigns[4].sprite = relicSprite;
                        }
                        else if(unitArray[5] == 2)
                        {
                            gameTypeSigns[4].sprite = barSprite;
                        }
                        else
                        {
                            gameTypeSigns[4].sprite = gemSprite;
                        }
                        break;
                    default:
                        break;
                }
            }
        }
        
        unitArray = GameManager.instance.runSettings.dungeonLevels[unitID];
        // Sits outside the boss check, so it runs for boss rooms too.
        if(unitArray[6] == 1)
        {
            myAnim.SetInteger("ActionNum2", 2);
            if(GameManager.instance.runSettings.dungeonLevels.Count > unitID)
            {
                // Only the first later unit with element 6 equal to 1 gets a line; the break ends
                // the scan.
                for(int i = unitID+1; i < GameManager.instance.runSettings.dungeonLevels.Count; i++)
                {
                    if(GameManager.instance.runSettings.dungeonLevels[i][6] == 1)
                    {
                        // Turns the vertical gap into a line slot as (dy + 4.5) × 2/3, rounded,
                        // then mirrored around 6. A gap of 0 gives 3 and slot 3, a gap of +3 gives
                        // 5 and slot 1, and a gap of −3 gives 1 and slot 5.
                        int lineNum = Mathf.RoundToInt(((levelSelectManager.levelUnits[i].transform.position.y - levelSelectManager.levelUnits[unitID].transform.position.y + 4.5f) * 0.66666666f));
                        
                        lineNum = Mathf.Abs(lineNum - 6);

                        // The copy is made at the template's world position and rotation with no
                        // parent, then whitened and stretched 1.75 times along y; the template
                        // itself is left unchanged.
                        GameObject newSprite = Instantiate(connectionLines[lineNum], connectionLines[lineNum].transform.position, connectionLines[lineNum].transform.rotation);
                        newSprite.GetComponent<SpriteRenderer>().color = Color.white;
                        newSprite.transform.localScale = new Vector3(newSprite.transform.localScale.x, newSprite.transform.localScale.y * 1.75f, newSprite.transform.localScale.z);
                        break;
                    }
                }
            }
        }
    }

    public void SelectThisDoor()
    {
        selectOutline.SetActive(true);
    }

    public void DeselectThisDoor()
    {
        selectOutline.SetActive(false);
    }
}
