/*
 * Builds, shows and navigates the room map of a dungeon run, kept as a list of seven-int entries
 * in GameManager.instance.runSettings.dungeonLevels. Start either generates a new map or rebuilds
 * the units of a stored one. To generate, GenerateDungeon lays out room columns,
 * SetRoomTypesAndOther assigns types, rewards and bar rooms, and SetBossRoom appends a final
 * single room. LoadDungeon instead recreates the units of a stored map. Units are created in the
 * same order as entries, so one index names the same room in levelUnits and dungeonLevels.
 * GetCurrentAvailableSet decodes the picked room's digit-coded links into reachable rooms of the
 * next column, StartNavigate lets the player cycle through them, and SelectRoomAndLoadNextLevel
 * turns the choice into a scene name and loads it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Assets.SimpleLocalization;
using UnityEngine.InputSystem;

public class LevelSelectManager : MonoBehaviour
{
[SpaceAttribute(10)]
[HeaderAttribute("Variables")]
    public int dungeonLength = 9;
    /// <summary>
    /// Step, in list entries, between special-room picks in SetRoomTypesAndOther; relic 218 lowers
    /// this field by one before the walk.
    /// </summary>
    public int specialRoomFrequency = 3;
    /// <summary>
    /// Overwritten in SetRoomTypesAndOther with Count/2 or Count/3 before each use, so the
    /// inspector value does not reach the placement.
    /// </summary>
    public int relicHuntRoomFrequency = 13;
    /// <summary>
    /// Step between reward picks: with 3 the walk visits entries 3, 6, 9 and so on, each shifted by
    /// -1, 0 or +1.
    /// </summary>
    public int rewardFrequency = 3;
    /// <summary>
    /// Replaced in SetRoomTypesAndOther by a value derived from the entry count before it is used.
    /// </summary>
    public int barFrequency = 7;
    [Range(1, 4)]
    public int maxRoomsPerSet = 3;
    [Range(1, 4)]
    public int minRoomsPerSet = 1;

    [HeaderAttribute("Prefabs")]
    public GameObject levelUnitPrefab;
    /// <summary>
    /// Index i here and index i in dungeonLevels refer to the same room, as long as the list starts
    /// empty; navigation and room selection rely on that shared index.
    /// </summary>
    public List<LevelUnit> levelUnits;
    /// <summary>
    /// Room count per column, filled only by GenerateDungeon, with the last column forced to 1 for
    /// the boss room; LoadDungeon leaves it unset.
    /// </summary>
    int [] dungeonSets;
    /// <summary>
    /// levelUnits indices of the rooms the player can pick now, in list order, which within a
    /// column is top slot first.
    /// </summary>
    public int[] currentRoomsToSelect;

    [SpaceAttribute(10)]
    [HeaderAttribute("UI")]
    public GameObject[] gameTypesLegend;
    /// <summary>
    /// Element 0 is shown only when at least one slot of saveLoad.unlockedGems holds a value above
    /// -1.
    /// </summary>
    public GameObject[] additionalLegendItems;
    public AudioSource audioSource;
    public AudioClip changeSelectionSound;
    public AudioClip selectSound;

    public TextMeshProUGUI floorNameText;
    /// <summary>
    /// Taken from GameManager in Start; StartNavigate reads the Submit and Navigate actions from
    /// it.
    /// </summary>
    PlayerInput playerInput;
    void Start()
    {
        playerInput = GameManager.instance.playerInput;
        // One unlocked gem is enough; the loop only ever sets the flag to true.
        bool notEmpty = false;
        for(int i = 0; i < GameManager.instance.saveLoad.unlockedGems.Length; i++)
        {
            if(GameManager.instance.saveLoad.unlockedGems[i] > -1)
            {
                notEmpty = true;
            }
        }
        additionalLegendItems[0].SetActive(notEmpty);
        

        // Element 6 is what GetCurrentAvailableSet reads as the picked room. Once it is set on the
        // last entry, the boss room, the stored map is cleared so a new one is generated below.
        // The map is kept when GetDungeonProgression returns less than 1.
        if(GameManager.instance.runSettings.dungeonLevels.Count > 0 && GameManager.instance.GetDungeonProgression() >= 1)
        {
            if(GameManager.instance.runSettings.dungeonLevels[GameManager.instance.runSettings.dungeonLevels.Count - 1][6] == 1)
            {
                GameManager.instance.runSettings.dungeonLevels.Clear();
            }
        }


        // An empty list, never built or cleared just above, leads to a new map and a music change;
        // a stored map is rebuilt without touching the music.
        if(GameManager.instance.runSettings.dungeonLevels.Count <= 0)
        {
            GenerateDungeon();
            GameManager.instance.musicManager.ChangeSnapShot(1, 1f);
            GameManager.instance.musicManager.ChangeClip("GameMusic", 1f);
        }else
        {
            LoadDungeon();
        }

        SetUnlockedGameTypes();

        // Only levels 1 to 4 have a floor name; any other levelNumber leaves floorNameText as it
        // is.
        switch(GameManager.instance.runSettings.levelNumber)
        {
            case 1:
                floorNameText.text = LocalizationManager.Localize("LevelSelect.Basement");
                floorNameText.color = new Color32(98, 189, 75, 255);
                break;
            case 2:
                floorNameText.text = LocalizationManager.Localize("LevelSelect.Lounge");
                floorNameText.color = new Color32(231, 185, 64, 255);
                break;
            case 3:
                floorNameText.text = LocalizationManager.Localize("LevelSelect.Freezer");
                floorNameText.color = new Color32(64, 142, 181, 255);
                break;
            case 4:
                floorNameText.text = LocalizationManager.Localize("LevelSelect.VIP");
                floorNameText.color = new Color32(215, 123, 186, 255);
                break;
        }
    }

    /// <summary>
    /// Legend entry i is shown only when room type i has the value 1; any other value hides it.
    /// </summary>
    void SetUnlockedGameTypes()
	{
		for(int i = 0; i < gameTypesLegend.Length; i ++)
		{
			if(GameManager.instance.saveLoad.unlockedRoomTypes[i] == 1)
			{
				gameTypesLegend[i].SetActive(true);
			}else
			{
				gameTypesLegend[i].SetActive(false);
			}
		}
	}

    /// <summary>
    /// Rebuilds units for a stored map and goes straight to navigation. It skips the staggered
    /// reveal of GenerateDungeon by setting every animator's ActionNum to 1 at once.
    /// </summary>
    void LoadDungeon()
    {
        // Start calls this only when the list holds entries, so the last-entry read has something
        // to index.
        dungeonLength = GameManager.instance.runSettings.dungeonLevels[GameManager.instance.runSettings.dungeonLevels.Count - 1][0];

        for(int i = 0; i < GameManager.instance.runSettings.dungeonLevels.Count; i ++)
        {
            GameObject temp = Instantiate(levelUnitPrefab, transform);
            // With the stored boss column as dungeonLength (8 on level 1), column c lands at -8 +
            // 2c. That is the same x GenerateDungeon gives it, -(9-1) + 2c, and the boss at column
            // 8 lands at x 8.
            float xPos = -dungeonLength+2*GameManager.instance.runSettings.dungeonLevels[i][0];
            // Slots 1 to 7 run top to bottom, 1.5 units apart: slot 1 gives 3, slot 4 gives -1.5,
            // slot 7 gives -6.
            float yPos = 4.5f - GameManager.instance.runSettings.dungeonLevels[i][1]*1.5f;
            temp.transform.position = new Vector3(xPos, yPos, 0);
            levelUnits.Add(temp.GetComponent<LevelUnit>());
            levelUnits[levelUnits.Count - 1].unitID = levelUnits.Count - 1;
        }
        // Both paths run this before GetCurrentAvailableSet, which reads each unit's unitArray and
        // connectionNum.
        UpdateLevelUnits();
        
        for(int i = 0; i < levelUnits.Count; i ++)
        {
            levelUnits[i].myAnim.SetInteger("ActionNum", 1);
        }

        currentRoomsToSelect = GetCurrentAvailableSet();

        StartCoroutine(StartNavigate());
    }

    /// <summary>
    /// Creates a new map in this order: gem availability, column sizes, one entry and unit per
    /// column room, types and rewards, and finally the boss room. The boss comes last so the index
    /// walks in SetRoomTypesAndOther see only the column rooms.
    /// </summary>
    void GenerateDungeon()
    {
        // Counts unlocked gem slots (not -1), caps the count at 4 and subtracts equipped ones.
        // Example: 6 unlocked and 2 equipped give 4 - 2 = 2, so the flag is set.
        int gemCount = 0;
        for(int i = 0; i < GameManager.instance.saveLoad.unlockedGems.Length; i ++)
        {
            if(GameManager.instance.saveLoad.unlockedGems[i] != -1)
            {
                gemCount ++;
            }
        }

        if(gemCount > 4)
        {
            gemCount = 4;
        }

        for(int i = 0; i < GameManager.instance.runSettings.equipedGems.Length; i ++)
        {
            if(GameManager.instance.runSettings.equipedGems[i] != -1)
            {
                gemCount --;
            }
        }
        Debug.Log("Gem count = " + gemCount);
        // Only ever set to true here; SetRoomTypesAndOther reads it when counting extra reward
        // rooms.
        if(gemCount > 0)
        {
            GameManager.instance.runSettings.gemEquipAvailable = true;
        }

        // Level 1 gives 9 columns: 8 room columns plus the boss column, which is forced to one
        // room below.
        dungeonLength = 8 + GameManager.instance.runSettings.levelNumber;
        dungeonSets = new int[dungeonLength];
        for(int i = 0; i < dungeonSets.Length; i ++ )
        {
            // Random.Range with int arguments excludes its max, hence the + 1 to include
            // maxRoomsPerSet.
            dungeonSets[i] = Random.Range(minRoomsPerSet, maxRoomsPerSet+1);

            if(i == dungeonSets.Length-1)
            {
                dungeonSets[i] = 1;
            }
        }

        // Stops before the last column, whose single room SetBossRoom adds.
        for(int i = 0; i < dungeonSets.Length - 1; i ++)
        {
            // Columns sit 2 units apart around 0: with 9 sets, column 0 is at -8 and column 7 at
            // 6.
            float xPos = -(dungeonSets.Length-1) + 2*i;
            Vector3 [] currentSpots = new Vector3[]{new Vector3(xPos, 0, 0)};

            // Slot s sits at y = (4 - s) * 1.5, matching toConnect below. One room uses slot 4 at
            // 0; four rooms use slots 1, 3, 5 and 7 at 4.5, 1.5, -1.5 and -4.5.
            switch(dungeonSets[i])
            {
                case 1:
                    currentSpots = new Vector3[]{new Vector3(xPos, 0, 0)};
                    break;
                case 2:
                    currentSpots = new Vector3[]{new Vector3(xPos, 1.5f, 0), new Vector3(xPos, -1.5f, 0)};
                    break;
                case 3:
                    currentSpots = new Vector3[]{new Vector3(xPos, 3f, 0), new Vector3(xPos, 0, 0), new Vector3(xPos, -3f, 0)};
                    break;
                case 4:
                    currentSpots = new Vector3[]{new Vector3(xPos, 4.5f, 0), new Vector3(xPos, 1.5f, 0), new Vector3(xPos, -1.5f, 0), new Vector3(xPos, -4.5f, 0)};
                    break;
            }

            // Per room, the slots it links to in the next column, written as decimal digits: 35
            // means slots 3 and 5, and 1357 means slots 1, 3, 5 and 7. GetCurrentAvailableSet
            // decodes these by size.
            int[] pos = new int[dungeonSets[i]];
            // Slot of each room on the 1-to-7 grid: one room takes 4, two take 3 and 5, three take
            // 2, 4 and 6, and four take 1, 3, 5 and 7.
            int[] toConnect = new int[dungeonSets[i]];

            // Tables are chosen by the next column's size, and every digit in them is a slot that
            // size really uses. The column before the boss always meets size 1, so all its rooms
            // link to slot 4.
            switch(dungeonSets[i])
            {
                case 1:
                    toConnect[0] = 4;
                    switch(dungeonSets[i+1])
                    {
                        case 1:
                            pos[0] = 4;
                            break;
                        case 2:
                            pos[0] = 35;
                            break;
                        case 3:
                            pos[0] = 246;
                            break;
                        case 4:
                            pos[0] = 1357;
                            break;
                    }
                    break;
                case 2:
                    toConnect[0] = 3;
                    toConnect[1] = 5;
                    // Each pass draws a new row and overwrites every element of pos, so the stored
                    // links come from the last draw alone.
                    for(int j = 0; j < 2; j ++)
                    {
                        switch(dungeonSets[i+1])
                        {
                            case 1:
                                pos[0] = 4;
                                pos[1] = 4;
                                break;
                            case 2:
                                // The first value of a row belongs to the top room and the second
                                // to the bottom room; {35, 3} lets the top room reach both rooms
                                // and the bottom room only slot 3.
                                int [][] pathsArr = new int [][]{new int []{3, 5}, new int []{5, 3}, new int []{35, 3},new int []{35,5}, new int []{3, 35}, new int []{5, 35}};
                                int rnd = Random.Range(0, pathsArr.Length);
                                pos[0] = pathsArr[rnd][0];
                                pos[1] = pathsArr[rnd][1];
                                break;
                            case 3:
                                int [][] pathsArr2 = new int [][]{new int []{2, 46}, new int []{24, 6}, new int []{24, 46}};
                                int rnd2 = Random.Range(0, pathsArr2.Length);
                                pos[0] = pathsArr2[rnd2][0];
                                pos[1] = pathsArr2[rnd2][1];
                                break;
                            case 4:
                                int [][] pathsArr3 = new int [][]{new int []{1, 357}, new int []{13, 57}, new int []{135, 7}, new int []{135, 57}, new int []{13, 357}};
                                int rnd3 = Random.Range(0, pathsArr3.Length);
                                pos[0] = pathsArr3[rnd3][0];
                                pos[1] = pathsArr3[rnd3][1];
                                break;
                        }
                    }
                    
                    break;
                case 3:
                    toConnect[0] = 2;
                    toConnect[1] = 4;
                    toConnect[2] = 6;
                    for(int j = 0; j < 3; j ++)
                    {
                        switch(dungeonSets[i+1])
                        {
                            case 1:
                                pos[0] = 4;
                                pos[1] = 4;
                                pos[2] = 4;
                                break;
                            case 2:
                                int [][] pathsArr = new int [][]{new int []{3, 5, 5}, new int []{3, 3, 5}, new int []{3, 35, 5}};
                                int rnd = Random.Range(0, pathsArr.Length);
                                pos[0] = pathsArr[rnd][0];
                                pos[1] = pathsArr[rnd][1];
                                pos[2] = pathsArr[rnd][2];
                                break;
                            case 3:
                                int [][] pathsArr2 = new int [][]{new int []{2, 4, 6}, new int []{2, 24, 6}, new int []{2, 46, 6}, new int []{2, 4, 46}, new int []{24, 4, 6}, new int []{2, 2, 46}, new int []{24, 6, 6}, new int []{24, 4, 46}};
                                int rnd2 = Random.Range(0, pathsArr2.Length);
                                pos[0] = pathsArr2[rnd2][0];
                                pos[1] = pathsArr2[rnd2][1];
                                pos[2] = pathsArr2[rnd2][2];
                                break;
                            case 4:
                                 int [][] pathsArr3 = new int [][]{new int []{1, 3, 57}, new int []{1, 35, 7}, new int []{13, 5, 7}, new int []{13, 35, 57}, new int []{13, 35, 7}, new int []{1, 35, 57}, new int []{13, 3, 57}};
                                int rnd3 = Random.Range(0, pathsArr3.Length);
                                pos[0] = pathsArr3[rnd3][0];
                                pos[1] = pathsArr3[rnd3][1];
                                pos[2] = pathsArr3[rnd3][2];
                                break;
                        }
                    }
                    
                    break;
                case 4:
                    toConnect[0] = 1;
                    toConnect[1] = 3;
                    toConnect[2] = 5;
                    toConnect[3] = 7;
                    for(int j = 0; j < 4; j ++)
                    {
                        switch(dungeonSets[i+1])
                        {
                            case 1:
                                pos[0] = 4;
                                pos[1] = 4;
                                pos[2] = 4;
                                pos[3] = 4;
                                break;
                            case 2:
                                int [][] pathsArr = new int [][]{new int []{3, 3, 5, 5}, new int []{3, 35, 5, 5}, new int []{3, 3, 35, 5}, new int []{3, 3, 3, 5}, new int []{3, 5, 5, 5}};
                                int rnd = Random.Range(0, pathsArr.Length);
                                pos[0] = pathsArr[rnd][0];
                                pos[1] = pathsArr[rnd][1];
                                pos[2] = pathsArr[rnd][2];
                                pos[3] = pathsArr[rnd][3];
                                break;
                            case 3:
                                int [][] pathsArr2 = new int [][]{new int []{2, 4, 6, 6}, new int []{2, 4, 4, 6}, new int []{2, 2, 4, 6}, new int []{2, 24, 46, 6}, new int []{2, 2, 46, 6}, new int []{2, 24, 6, 6}};
                                int rnd2 = Random.Range(0, pathsArr2.Length);
                                pos[0] = pathsArr2[rnd2][0];
                                pos[1] = pathsArr2[rnd2][1];
                                pos[2] = pathsArr2[rnd2][2];
                                pos[3] = pathsArr2[rnd2][3];
                                break;
                            case 4:
                                int [][] pathsArr3 = new int [][]{new int []{1, 3, 5, 7}, new int []{1, 1, 3, 57}, new int []{13, 5, 7, 7}, new int []{13, 5, 5, 7}, new int []{1, 3, 3, 57}, new int []{3, 1, 5, 7}, new int []{1, 3, 7, 5}, new int []{1, 5, 3, 7}, new int []{3, 1, 7, 5}};
                                int rnd3 = Random.Range(0, pathsArr3.Length);
                                pos[0] = pathsArr3[rnd3][0];
                                pos[1] = pathsArr3[rnd3][1];
                                pos[2] = pathsArr3[rnd3][2];
                                pos[3] = pathsArr3[rnd3][3];
                                break;
                        }
                    }                    
                    break;
            }

            // One entry per room, top to bottom, as {column, slot, links, room type, reward flag,
            // lock-reward value, element 6}. Type and rewards start at 0 and are filled by
            // SetRoomTypesAndOther.
            for(int j = 0; j < dungeonSets[i]; j ++)
            {
                int xPosition = i;
                int yPosition = toConnect[j];
                int connectionNum = pos[j];

                int isBossRoom = 0;
                int roomtype = 0;
                int hasReward = 0;
                int hasLockReward = 0;
                GameObject temp = Instantiate(levelUnitPrefab, transform);
                temp.transform.position = currentSpots[j];
                levelUnits.Add(temp.GetComponent<LevelUnit>());
                // Unit and entry are appended together, keeping unitID equal to the entry's index.
                levelUnits[levelUnits.Count - 1].unitID = levelUnits.Count - 1;
                
                int[] levelData = new int[]{xPosition, yPosition, connectionNum, roomtype, hasReward, hasLockReward, isBossRoom};
                GameManager.instance.runSettings.dungeonLevels.Add(levelData);
            }
        }

        // Runs while the list holds only column rooms, before the boss entry exists.
        SetRoomTypesAndOther();
        SetBossRoom();

        // Both paths run this before GetCurrentAvailableSet, which reads fields on the units.
        UpdateLevelUnits();

        currentRoomsToSelect = GetCurrentAvailableSet();

        // The reveal ends by starting StartNavigate.
        StartCoroutine(ShowRooms());
    }

    /// <summary>
    /// Gives each unit a reference to this manager, then has it refresh through UpdateDoorUnit.
    /// </summary>
    void UpdateLevelUnits()
    {
        for(int i = 0; i < levelUnits.Count; i ++)
        {
            levelUnits[i].levelSelectManager = this;
            levelUnits[i].UpdateDoorUnit();
            
        }
    }
    /// <summary>
    /// Appends the boss room as the last entry and unit: column dungeonLength - 1, slot 4, no
    /// links, room type -2 and a lock-reward value of 1.
    /// </summary>
    void SetBossRoom()
    {
        int xPosition = dungeonLength - 1;
        int yPosition = 4;
        int connectionNum = 0;

        int isBossRoom = 0;
        int roomtype = -2;
        int hasReward = 0;
        int hasLockReward = 1;
        GameObject temp = Instantiate(levelUnitPrefab, transform);
        // x equals the column number, 8 on level 1, two units right of the last room column at 6.
        temp.transform.position = new Vector3(xPosition, 0, 0);
        levelUnits.Add(temp.GetComponent<LevelUnit>());
        levelUnits[levelUnits.Count - 1].unitID = levelUnits.Count - 1;
        
        int[] levelData = new int[]{xPosition, yPosition, connectionNum, roomtype, hasReward, hasLockReward, isBossRoom};
        GameManager.instance.runSettings.dungeonLevels.Add(levelData);
    }

    /// <summary>
    /// Fills elements 3 to 5 of the column-room entries. Later passes overwrite earlier ones in
    /// this order: types, rewards, extra rewards, bar rooms, special rooms, type 3 rooms, type 8
    /// rooms, first-column cleanup, and relic 246 rewards.
    /// </summary>
    void SetRoomTypesAndOther()
    {
        
        // Flat index into dungeonLevels; it advances by each column's room count, matching the
        // order in which GenerateDungeon appended entries.
        int parsedDungeon = 0;
        for(int i= 0; i < dungeonLength - 1; i++)
        {
            // Candidates are unlocked types other than 3 and 8, which get their own passes below.
            // Columns of 3 or more rooms take each candidate twice, so two unlocked types still
            // cover four rooms. The list must end up at least as long as the column's room count.
            List<int> possibleTypes = new List<int>();
            for(int j = 0; j < GameManager.instance.saveLoad.unlockedRoomTypes.Length; j ++)
            {
                if(GameManager.instance.saveLoad.unlockedRoomTypes[j] == 1)
                {
                    switch(j)
                    {
                        case 3:
                            break;
                        case 8:
                            break;
                        default:
                            possibleTypes.Add(j);
                            break;
                    }
                    
                    if(dungeonSets[i] >= 3)
                    {
                        if(j != 3 && j != 8){possibleTypes.Add(j);}
                    }
                }
            }
            // Fisher-Yates shuffle: slot j swaps with a random slot from j to the end, so rooms
            // get distinct types unless a type was added twice.
            for(int j = 0; j < possibleTypes.Count; j ++)
            {
                int temp = possibleTypes[j];
                int rnd = Random.Range(j, possibleTypes.Count);
                possibleTypes[j] = possibleTypes[rnd];
                possibleTypes[rnd] = temp;
            }
            

            for(int j = 0; j < dungeonSets[i]; j ++)
            {
                GameManager.instance.runSettings.dungeonLevels[parsedDungeon][3] = possibleTypes[j];
                parsedDungeon++;
            }
        }


        // Distinct indices that got a lock reward; they form the pool for the upgraded rewards
        // below.
        List<int> rewardSpots = new List<int>();
        int currentPos = rewardFrequency;
        // With step 3 and 20 entries, centres 3, 6, ..., 18 are visited, each shifted by -1, 0 or
        // +1. The last index is never a centre.
        while(currentPos < GameManager.instance.runSettings.dungeonLevels.Count - 1)
        {
            float rnd = Random.Range(0f, 1f);
            int posOffset = Random.Range(-1, 2);
            // Element 5 is set to 1 either way; half the time element 4 is set as well.
            if(rnd > 0.5f)
            {
                GameManager.instance.runSettings.dungeonLevels[currentPos + posOffset][4] = 1;
                GameManager.instance.runSettings.dungeonLevels[currentPos + posOffset][5] = 1;
            }else
            {
                GameManager.instance.runSettings.dungeonLevels[currentPos + posOffset][5] = 1;
            }

            // Offsets can land two centres on one entry, so duplicates are skipped.
            if(!rewardSpots.Contains(currentPos+posOffset))
            {
                rewardSpots.Add(currentPos+posOffset);
            }

            currentPos+=rewardFrequency;
        }

        // Counts unlocked gem-specific relics, subtracts one and clamps to 0..3, then adds one
        // when gemEquipAvailable. Example: 3 relics give 2, plus 1 gives 3, and with 6 reward
        // spots the cap of 3 allows all of them.
        int extraRewardRooms = 0;
        for(int i = 0; i < GameManager.instance.gemSpecificRelics.Count; i ++)
        {
            if(GameManager.instance.saveLoad.unlockedRelics[GameManager.instance.gemSpecificRelics[i]] > 0)
            {
                extraRewardRooms++;
            }
        }

        extraRewardRooms--;
        extraRewardRooms = Mathf.Clamp(extraRewardRooms, 0, 3);

        if(GameManager.instance.runSettings.gemEquipAvailable)
        {
            extraRewardRooms ++;
        }

        // rewardSpots.Count/2 is integer division already, so 5 spots allow at most 2 upgrades.
        extraRewardRooms = Mathf.Clamp(extraRewardRooms, 0, Mathf.FloorToInt(rewardSpots.Count/2));

        for(int i = 0; i < extraRewardRooms; i ++)
        {
            int rnd = Random.Range(0, rewardSpots.Count);
            int randomValue = rewardSpots[rnd];

            GameManager.instance.runSettings.dungeonLevels[randomValue][5] = 3;

            // Removing the used spot keeps the upgraded rooms distinct.
            rewardSpots.Remove(randomValue);
        }

        int barRoomNr = 0;
        // Without relic 240, one bar column is picked: the column of entry round(Count / 1.2),
        // entry 17 of 20. Every room in that column gets lock-reward value 2.
        if(!GameManager.instance.runSettings.currentRelics.Contains(240))
        {
            barFrequency = Mathf.RoundToInt(GameManager.instance.runSettings.dungeonLevels.Count/1.2f);
            int setOnWhichCanSpawn = GameManager.instance.runSettings.dungeonLevels[barFrequency][0];
            for(int i = 0; i < GameManager.instance.runSettings.dungeonLevels.Count; i ++)
            {
                if(GameManager.instance.runSettings.dungeonLevels[i][0] == setOnWhichCanSpawn)
                {
                    GameManager.instance.runSettings.dungeonLevels[i][5] = 2;
                }
            }
        }else
        {
            // With relic 240 the step is Count divided by a random float from 1 to the relic value
            // plus 1, so higher relic values allow shorter steps.
            barFrequency = Mathf.RoundToInt(GameManager.instance.runSettings.dungeonLevels.Count/Random.Range(1f,GameManager.instance.GetRelicValue(240)+1f));
            
            // Finds the first entry past column 0 and starts one after it. Only the first 7
            // entries are checked, and column 0 holds at most 4 rooms; setting i to 10 ends the
            // loop.
            int startSpot = 0;
            for(int i = 0; i < 7; i ++)
            {
                if(GameManager.instance.runSettings.dungeonLevels[i][0] != 0)
                {
                    startSpot = i+1;
                    i = 10;
                }
            }
            // The first bar centre falls at random within one step of that start.
            startSpot = Random.Range(startSpot, startSpot + barFrequency);
            int currentPost = startSpot;
            while(currentPost < GameManager.instance.runSettings.dungeonLevels.Count - 1)
            {
                int posOffset = Random.Range(-1,2);
                GameManager.instance.runSettings.dungeonLevels[currentPost+posOffset][5] = 2;
                barRoomNr++;
                // Once the relic value's number of bar rooms is placed, currentPost is set to 200,
                // which is meant to end the walk.
                if(barRoomNr >= GameManager.instance.GetRelicValue(240))
                {
                    currentPost = 200;
                }
                currentPost+= barFrequency;
            }
        }
        
        // Relic 218 shortens the special-room step, from 3 to 2 by default, and raises the chance
        // below to 0.66.
        if(GameManager.instance.runSettings.currentRelics.Contains(218))
        {
            specialRoomFrequency--;
        }

        int specialRoomCurrentPos = specialRoomFrequency;
        while(specialRoomCurrentPos < GameManager.instance.runSettings.dungeonLevels.Count - 1)
        {
            float rnd = Random.Range(0f, 1f);
            int posOffset = Random.Range(-1, 2);

            float perc = 0.5f;
            if(GameManager.instance.runSettings.currentRelics.Contains(218))
            {
                perc = 0.66f;
            }
            // Under perc the room gets the reward flag. Otherwise it becomes a random room (type
            // -1) only if its lock-reward value is not 1, 2 or 3; if it holds one of those, it
            // gets the reward flag instead. SelectRoomAndLoadNextLevel resolves type -1.
            if(rnd < perc)
            {
                GameManager.instance.runSettings.dungeonLevels[specialRoomCurrentPos + posOffset][4] = 1;
            }else if(GameManager.instance.runSettings.dungeonLevels[specialRoomCurrentPos + posOffset][5] != 1 && GameManager.instance.runSettings.dungeonLevels[specialRoomCurrentPos + posOffset][5] != 2 && GameManager.instance.runSettings.dungeonLevels[specialRoomCurrentPos + posOffset][5] != 3)
            {
                GameManager.instance.runSettings.dungeonLevels[specialRoomCurrentPos + posOffset][3] = -1;
            }else
            {
                GameManager.instance.runSettings.dungeonLevels[specialRoomCurrentPos + posOffset][4] = 1;
            }
            
            specialRoomCurrentPos+= specialRoomFrequency;
        }


        // Type 3 rooms are placed only when type 3 is unlocked; they replace any earlier type and
        // clear the reward flag.
        if(GameManager.instance.saveLoad.unlockedRoomTypes[3] == 1)
        {
            // With relic 243, the whole column of the middle entry becomes type 3; its bar value 2
            // is kept and other lock rewards are cleared.
            if(GameManager.instance.runSettings.currentRelics.Contains(243))
            {
                int setOnWhichCanSpawn = GameManager.instance.runSettings.dungeonLevels[Mathf.RoundToInt(GameManager.instance.runSettings.dungeonLevels.Count / 2f)][0];
                for(int i = 0; i < GameManager.instance.runSettings.dungeonLevels.Count; i ++)
                {
                    if(GameManager.instance.runSettings.dungeonLevels[i][0] == setOnWhichCanSpawn)
                    {
                        GameManager.instance.runSettings.dungeonLevels[i][3] = 3;
                        GameManager.instance.runSettings.dungeonLevels[i][4] = 0;

                        if(GameManager.instance.runSettings.dungeonLevels[i][5] != 2)
                        {
                            GameManager.instance.runSettings.dungeonLevels[i][5] = 0;
                        }
                    }
                }
            }else
            {
                // There is an 80% chance of a step of Count/2 and 20% of Count/3. The offset range
                // round(6/div) is 3 or 2, and the int Random.Range excludes its max, so offsets
                // run from -3 to 2 or -2 to 1. Example: 20 entries with div 2 give a step of 10
                // and one room near entry 10.
                float divisionValue = 2;
                float rnd = Random.Range(0f, 1f);
                if(rnd < 0.2f)
                {
                    divisionValue = 3;
                }
                relicHuntRoomFrequency = Mathf.RoundToInt(GameManager.instance.runSettings.dungeonLevels.Count/divisionValue);
                int roomIndex = relicHuntRoomFrequency;
                while(roomIndex < GameManager.instance.runSettings.dungeonLevels.Count - 1)
                {
                    int range = Mathf.RoundToInt(6/divisionValue);
                    int offSet = Random.Range(-range, range);
                    GameManager.instance.runSettings.dungeonLevels[roomIndex + offSet][3] = 3;
                    GameManager.instance.runSettings.dungeonLevels[roomIndex + offSet][4] = 0;
                    GameManager.instance.runSettings.dungeonLevels[roomIndex + offSet][5] = 0;
                    roomIndex += relicHuntRoomFrequency;
                }
            }
        }
        // Same placement for type 8, drawn separately. It runs after the type 3 pass, so it can
        // overwrite a type 3 room, and it reuses relicHuntRoomFrequency.
        if(GameManager.instance.saveLoad.unlockedRoomTypes[8] == 1)
        {
            float divisionValue = 2;
            float rnd = Random.Range(0f, 1f);
            if(rnd < 0.2f)
            {
                divisionValue = 3;
            }
            relicHuntRoomFrequency = Mathf.RoundToInt(GameManager.instance.runSettings.dungeonLevels.Count/divisionValue);
            int roomIndex = relicHuntRoomFrequency;
            while(roomIndex < GameManager.instance.runSettings.dungeonLevels.Count - 1)
            {
                int range = Mathf.RoundToInt(6/divisionValue);
                int offSet = Random.Range(-range, range);
                GameManager.instance.runSettings.dungeonLevels[roomIndex + offSet][3] = 8;
                GameManager.instance.runSettings.dungeonLevels[roomIndex + offSet][4] = 0;
                GameManager.instance.runSettings.dungeonLevels[roomIndex + offSet][5] = 0;
                roomIndex += relicHuntRoomFrequency;
            }
        }

        // First-column rooms never keep rewards, and while saveLoad.dayNumber is 2 or less they
        // are all type 0.
        for(int i = 0; i < dungeonSets[0]; i ++)
        {
            GameManager.instance.runSettings.dungeonLevels[i][4] = 0;
            GameManager.instance.runSettings.dungeonLevels[i][5] = 0;

            if(GameManager.instance.saveLoad.dayNumber <= 2)
            {
                GameManager.instance.runSettings.dungeonLevels[i][3] = 0;
            }
        }


        // Relic 246 gives the reward flag to every entry but the last whose type is fixed and not
        // 3, type 8 included. Random rooms (-1) get the flag when picked, in
        // SelectRoomAndLoadNextLevel.
        if(GameManager.instance.runSettings.currentRelics.Contains(246))
        {
            for(int i = 0; i < GameManager.instance.runSettings.dungeonLevels.Count - 1; i ++)
            {
                if(GameManager.instance.runSettings.dungeonLevels[i][3] > -1 && GameManager.instance.runSettings.dungeonLevels[i][3] != 3)
                {
                    GameManager.instance.runSettings.dungeonLevels[i][4] = 1;
                }
            }
        }
    }

    /// <summary>
    /// Reveals units one by one, 0.025 s apart, through animator ActionNum 2, then starts
    /// navigation; 30 units take about 0.75 s.
    /// </summary>
    IEnumerator ShowRooms()
    {
        for(int i = 0; i < levelUnits.Count; i ++)
        {
            yield return new WaitForSeconds(0.025f);   
            levelUnits[i].myAnim.SetInteger("ActionNum", 2);
        }
        
        StartCoroutine(StartNavigate());
    }

    /// <summary>
    /// Returns the levelUnits indices of the rooms reachable now, in list order.
    /// </summary>
    int [] GetCurrentAvailableSet()
    {
        List<int> availableRooms = new List<int>();

        // The last entry whose element 6 is 1 counts as the room picked before; if several are
        // set, the highest index wins.
        int selectedRoomId = -1;
        for(int i = 0; i < GameManager.instance.runSettings.dungeonLevels.Count; i ++)
        {
            if(GameManager.instance.runSettings.dungeonLevels[i][6] == 1)
            {
                selectedRoomId = i;
            }
        }

        // With no pick yet, the candidates are the column-0 units; column 0 has at most four
        // rooms, so the first five units cover it.
        if(selectedRoomId == -1)
        {
            for(int i = 0; i < 5; i ++)
            {
                if(levelUnits[i].unitArray[0] == 0)
                {
                    availableRooms.Add(i);
                }
            }
        }else
        {
            int xPos = levelUnits[selectedRoomId].unitArray[0];
            int connectedNr = levelUnits[selectedRoomId].connectionNum;
            
            // connectionNum is decoded by digit count. The four-digit value, only ever 1357, means
            // slots 1, 3, 5 and 7; 246 splits into 2, 4 and 6; 35 into 3 and 5; and a single digit
            // is one slot. Candidates must also sit in the next column.
            if(connectedNr > 1000)
            {
                for(int i = 0; i < levelUnits.Count; i ++)
                {
                    if(levelUnits[i].unitArray[0] == xPos+1)
                    {
                        if(levelUnits[i].unitArray[1] == 1 || levelUnits[i].unitArray[1] == 3 || levelUnits[i].unitArray[1] == 5 || levelUnits[i].unitArray[1] == 7)
                        {
                            availableRooms.Add(i);
                        }
                    }
                }
            }else if(connectedNr > 100)
            {
                // For 357: 357 / 100 = 3, (357 % 100) / 10 = 5 and 357 % 10 = 7. Integer division
                // already floors.
                int pos1 = Mathf.FloorToInt(connectedNr/100);
                int pos2 = Mathf.FloorToInt((connectedNr%100)/10);
                int pos3 = Mathf.FloorToInt((connectedNr%100)%10);

                for(int i = 0; i < levelUnits.Count; i ++)
                {
                    if(levelUnits[i].unitArray[0] == xPos+1)
                    {
                        if(levelUnits[i].unitArray[1] == pos1 || levelUnits[i].unitArray[1] == pos2 || levelUnits[i].unitArray[1] == pos3)
                        {
                            availableRooms.Add(i);
                        }
                    }
                }
            }else if(connectedNr > 10)
            {
                int pos1 = Mathf.FloorToInt(connectedNr/10);
                int pos2 = Mathf.FloorToInt(connectedNr%10);

                for(int i = 0; i < levelUnits.Count; i ++)
                {
                    if(levelUnits[i].unitArray[0] == xPos+1)
                    {
                        if(levelUnits[i].unitArray[1] == pos1 || levelUnits[i].unitArray[1] == pos2)
                        {
                            availableRooms.Add(i);
                        }
                    }
                }
            }else
            {
                for(int i = 0; i < levelUnits.Count; i ++)
                {
                    if(levelUnits[i].unitArray[0] == xPos+1)
                    {
                        if(levelUnits[i].unitArray[1] == connectedNr)
                        {
                            availableRooms.Add(i);
                        }
                    }
                }
            }
        }

        return availableRooms.ToArray();
    }

    /// <summary>
    /// Waits while GameManager reports a level loading, highlights the first candidate, then checks
    /// each frame until Submit is pressed while the game is not paused.
    /// </summary>
    IEnumerator StartNavigate()
    {
        Debug.Log("Start navigate level select");
        
        while(GameManager.instance.levelLoading)
        {
            yield return new WaitForEndOfFrame();
        }
        
        // Index into currentRoomsToSelect, not into levelUnits; that array must hold at least one
        // room.
        int currentSelected = 0;
        

        DeselectAllDoors();
        levelUnits[currentRoomsToSelect[currentSelected]].SelectThisDoor();
        audioSource.PlayOneShot(changeSelectionSound);

        while (!playerInput.actions["Submit"].WasPressedThisFrame() || GameManager.instance.gameIsPaused)
        {
            // Only vertical Navigate presses count. Up moves toward index 0, the upper room; down
            // moves toward the end, and the index stops at either end. The highlight and sound
            // replay even when the index does not move.
            if(!GameManager.instance.gameIsPaused && playerInput.actions["Navigate"].ReadValue<Vector2>().y != 0 && playerInput.actions["Navigate"].WasPressedThisFrame())
            {
                bool selectUp = true;
                if(playerInput.actions["Navigate"].ReadValue<Vector2>().y < 0){selectUp = false;}

                if(selectUp && currentSelected != 0)
                {
                    currentSelected--;
                }else if(!selectUp && currentSelected != currentRoomsToSelect.Length - 1)
                {
                    currentSelected++;
                }
                
                DeselectAllDoors();
                levelUnits[currentRoomsToSelect[currentSelected]].SelectThisDoor();
                audioSource.PlayOneShot(changeSelectionSound);
            }
            yield return new WaitForEndOfFrame();
        }
        
        Debug.Log("Level selected");

        // The chosen value is a levelUnits index, which also serves as the dungeonLevels index
        // stored in currentRoom.
        SelectRoomAndLoadNextLevel(currentRoomsToSelect[currentSelected]);
    }

    /// <summary>
    /// Only the current candidates are cleared; other units keep their state.
    /// </summary>
    void DeselectAllDoors()
    {
        for(int i = 0; i < currentRoomsToSelect.Length; i ++)
        {    
            levelUnits[currentRoomsToSelect[i]].DeselectThisDoor();
        }
    }

    /// <summary>
    /// Stores the choice in runSettings.currentRoom, then picks the scene. The boss scene is used
    /// when GetCurrentSetId matches the last entry's column; otherwise the scene comes from the
    /// room's type.
    /// </summary>
    void SelectRoomAndLoadNextLevel(int selectedRoom)
    {
        audioSource.PlayOneShot(selectSound);

        GameManager.instance.runSettings.currentRoom = selectedRoom;
        string roomName = "";

        if(GameManager.instance.GetCurrentSetId() == GameManager.instance.runSettings.dungeonLevels[GameManager.instance.runSettings.dungeonLevels.Count - 1][0])
        {
            switch(GameManager.instance.runSettings.levelNumber)
            {
                case 1:
                    roomName = "GM_Boss1";
                    break;
                case 2:
                    roomName = "GM_Boss2";
                    break;
                case 3:
                    roomName = "GM_Boss3";
                    break;
                case 4:
                    // On level 4 a cutscene scene loads instead while saveLoad.tutorialNum is
                    // below 4.
                    if(GameManager.instance.saveLoad.tutorialNum < 4)
                    {
                        roomName = "CutScenes2";
                    }else
                    {
                        roomName = "GM_Boss4";
                    }
                    break;
            }
        }else
        {
            int roomType = GameManager.instance.runSettings.dungeonLevels[selectedRoom][3];
            if(roomType == -1)
            {
                int roomTypeCountTotal = 0;
                for(int i = 0; i < GameManager.instance.saveLoad.unlockedRoomTypes.Length; i ++)
                {
                    if(GameManager.instance.saveLoad.unlockedRoomTypes[i] == 1)
                    {
                        roomTypeCountTotal ++;
                    }
                }

                // A type -1 room draws from 0 up to the number of unlocked types minus one,
                // rerolling 3 and 8; with 6 unlocked types the draw is 0 to 5.
                roomType = Random.Range(0, roomTypeCountTotal);
                while(roomType == 3 || roomType == 8)
                {
                    roomType = Random.Range(0, roomTypeCountTotal);
                }

                // Mirrors the relic 246 pass in SetRoomTypesAndOther, which skipped type -1 rooms.
                if(GameManager.instance.runSettings.currentRelics.Contains(246))
                {
                    GameManager.instance.runSettings.dungeonLevels[selectedRoom][4] = 1;
                }
            }
            // Types without a case, such as -2, leave roomName empty.
            switch(roomType)
            {
                case 0:
                    roomName = "GM_EnemyCount";
                    break;
                case 1:
                    roomName = "GM_Crystal";
                    break;
                case 2:
                    roomName = "GM_ProtectionStatue";
                    break;
                case 3:
                    roomName = "GM_Traps";
                    break;
                case 4:
                    roomName = "GM_Pilars";
                    break;
                case 5:
                    roomName = "GM_KingOfTheHill";
                    break;
                case 6:
                    roomName = "GM_PressurePlates";
                    break;
                case 7:
                    roomName = "GM_Idols";
                    break;
                case 8:
                    roomName = "GM_Challenge";
                    break;
            }
        }

        // Relic 9 pays currency equal to its rounded relic value on each room pick until
        // piggyBroken is set, then reports the trigger.
        if(GameManager.instance.runSettings.currentRelics.Contains(9) && !GameManager.instance.runSettings.piggyBroken)
        {
            GameManager.instance.currency.AddCurrency(Mathf.RoundToInt(GameManager.instance.GetRelicValue(9)), 1);
            GameManager.instance.procketRelics.RelicProcked(9, 2);
        }

        // Power-up values are reset before LoadLevel starts the next scene.
        GameManager.instance.GetComponent<PowerUpManager>().ResetValues();
        Debug.Log("Load selected level, scene to load = " + roomName);
        GameManager.instance.LoadLevel(roomName);
    }
}
