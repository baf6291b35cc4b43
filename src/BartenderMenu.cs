/*
 * Runs the bar shop, which has eight slots: slots 0–2 hold relics drawn by rarity, and slots 3–7
 * hold energy, soul HP, normal HP, debuff removal and a bar refresh. Start fills the exclusion
 * list and then calls SetAllItems, which draws relics through GetThreeRelics and SortByRarity.
 * SetAllItems also fills the parallel per-slot arrays threeRelics, itemDescriptions and
 * itemPrices. ItemSelected shows a slot's description and price. BuyItem charges for the slot and
 * applies it, then marks it sold by setting its description to the localized SoldOut text; later
 * checks compare against that text.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Assets.SimpleLocalization;

public class BartenderMenu : MonoBehaviour
{
    /// <summary>
    /// Update swaps the bartender's line only while this is true.
    /// </summary>
    public bool menuOpened;

    [Header("AUDIO")]
    public AudioSource audioSource;
    public AudioClip confirmSound, negativeSound, clickSound;

    [Header("INFO TEXT CLOUD")]
    public GameObject infoTextCloud;
    public TextMeshProUGUI infoText, priceText;
    
    [Header("BARTENDER")]
    public Sprite[] bartenderSprites;
    public Image bartenderImage;
    public GameObject bartenderWantedSign, bartenderBackground, bartenderWantedSignBackground, bartenderBlinkImage;
    public TextMeshProUGUI bartenderText;
    public Button readyButton;

    [Header("ITEMS")]
    public Image[] itemImagesBack;
    public Image[] itemImages;
    /// <summary>
    /// Relic IDs for slots 0–2, replaced each time SetAllItems runs.
    /// </summary>
    private int[] threeRelics = new int[3];
    /// <summary>
    /// Tier per relic slot, from 0 (common) to 3 (epic), used to index rarityColors.
    /// </summary>
    private int[] rarity = new int[3];
    /// <summary>
    /// Price per slot, eight entries; a sold slot's price is set to 0.
    /// </summary>
    private int[] itemPrices;
    /// <summary>
    /// Text per slot; a value equal to the localized SoldOut string marks the slot as sold.
    /// </summary>
    private string[] itemDescriptions;
    public Sprite notAvailableBig, notAvailableSmall;
    public Sprite[] consumablesSprites;
    /// <summary>
    /// Indexed by tier 0–3, so it needs at least four colors.
    /// </summary>
    public Color[] rarityColors;
    public Outline[] rarityOutlines;
    /// <summary>
    /// Both bartender animation loops keep running while this is true.
    /// </summary>
    private bool animaterBartender = true;

    /// <summary>
    /// The four tier pools are rebuilt by SortByRarity before every draw; GetThreeRelics removes
    /// each pick so the three slots differ.
    /// </summary>
    private List<int> commonRelics = new List<int>();
    private List<int> uncommonRelics = new List<int>();
    private List<int> rareRelics = new List<int>();
    private List<int> epicRelics = new List<int>();
    /// <summary>
    /// Filled in Start before SetAllItems runs, because SortByRarity reads it.
    /// </summary>
    List<int> relicsNotAvailableInBar;

    [Header("RELIC SPECIFIC STUFF")]
    public Image piggyImage;
    public Sprite brokenPiggySprite;

    private void Update()
    {
        if(menuOpened)
        {
            // Runs every frame, so the "is that all" line is reapplied for as long as the ready
            // button holds the UI selection.
            if(UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == readyButton.gameObject)
            {
                bartenderText.text = Assets.SimpleLocalization.LocalizationManager.Localize("Additional.BartenderIsThatAll");
            }
        }
    }
    private void Start()
    {
        // These relic IDs are never offered here; SortByRarity filters them out.
        relicsNotAvailableInBar = new List<int>()
        {
            5,9,13,14,15,41,47,85,86,120,161,180
        };

        SetAllItems();
        GameManager.instance.playerAttack.ChangeEnergyAmount(0);
        bartenderText.text = Assets.SimpleLocalization.LocalizationManager.Localize("Additional.BarRandomSentence1");

        // When this gem entry is above -1, a wanted sign replaces the bartender portrait and no
        // animation coroutines start.
        if(GameManager.instance.saveLoad.unlockedGems[3] > -1)
        {
            bartenderImage.enabled = false;
            bartenderWantedSign.SetActive(true);
            bartenderBackground.SetActive(false);
            bartenderWantedSignBackground.SetActive(true);

            // Multiplying the speech bubble parent's position by 1000 moves it far from its place
            // instead of deactivating it.
            bartenderText.transform.parent.transform.position *= 1000f;
        }
        else
        {
           StartCoroutine(BartenderAnim());
           StartCoroutine(BartenderBlink());
        }

        GameManager.instance.pauseMenu.OpenGamepadCursor(true,5);

        // Relic 9 shows a piggy image, already broken if a purchase broke it earlier in the run;
        // BuyItem breaks it on any purchase.
        if (GameManager.instance.runSettings.currentRelics.Contains(9))
        {
            piggyImage.enabled = true;
            if(GameManager.instance.runSettings.piggyBroken == true)
            {
                piggyImage.sprite = brokenPiggySprite;
            }
        }
        // Relic 47 is the one that lets BuyItem accept a free upgrade when coins are short, so it
        // procs on entry while free upgrades remain.
        if(GameManager.instance.runSettings.currentRelics.Contains(47) && GameManager.instance.runSettings.freeUpgrades > 0)
        {
            GameManager.instance.procketRelics.RelicProcked(47, 2f);
        }
    }
    /// <summary>
    /// Fills sprites, descriptions and prices for every slot. Called from Start, after buying slot
    /// 7 and when relic 158 sees all relic slots sold. The arrays are recreated, so consumable
    /// slots that were already sold become buyable again.
    /// </summary>
    public void SetAllItems()
    {
        Debug.Log("Set all items in bar");
        // Sized for eight slots; the loop below runs to itemImages.Length, which must not exceed
        // this.
        itemDescriptions = new string[8];
        itemPrices = new int[8];
        threeRelics = GetThreeRelics();
        for (int i = 0; i  < itemImages.Length; i++)
        {
            if(i < 3)
            {
                itemImagesBack[i].sprite = GameManager.instance.GetRelicSprite(threeRelics[i]);
                itemImages[i].sprite = itemImagesBack[i].sprite;
                string[] relicText = GameManager.instance.GetRelicTexts(threeRelics[i]);
                // The relic's first text is shown in green, with the second text on the next line.
                itemDescriptions[i] = "<color=#9EF05B>" + relicText[0] + "</color>" + "\n" + relicText[1];

                // The third relic text is the rarity weight. Price = round(30 / sqrt(weight)) plus
                // 0–9. Weight 2 gives 21 (21–30), 0.5 gives 42 (42–51), 0.25 gives 60 (60–69), and
                // 0.1 gives 94.87 → 95 (95–104).
                float parsedFloat = float.Parse(relicText[2], System.Globalization.CultureInfo.InvariantCulture);
                parsedFloat = Mathf.Sqrt(parsedFloat);
                int potentialRelicValue = Mathf.RoundToInt(30 / parsedFloat);
                potentialRelicValue += UnityEngine.Random.Range(0, 10);
                itemPrices[i] = potentialRelicValue;
                // A price just one coin over the player's balance is lowered to the balance, e.g.
                // 24 coins and price 25 → 24.
                if(itemPrices[i] == GameManager.instance.runSettings.coins + 1)
                {
                    itemPrices[i] = GameManager.instance.runSettings.coins;
                }
            }
            else
            {
                // Slots 3–5 use sprites 0–2; slots 6 and 7 are overridden with indices 5 and 6, so
                // the array needs at least seven sprites.
                itemImagesBack[i].sprite = consumablesSprites[i - 3];
                switch (i)
                {
                    case 3:
                        itemDescriptions[i] = Assets.SimpleLocalization.LocalizationManager.Localize("Additional.BartenderBuyEnergy");
                        itemPrices[i] = 16;
                        break;
                    case 4:
                        itemDescriptions[i] = Assets.SimpleLocalization.LocalizationManager.Localize("Additional.BartenderBuySoulHP");
                        itemPrices[i] = 32;
                        break;
                    case 5:
                        itemDescriptions[i] = Assets.SimpleLocalization.LocalizationManager.Localize("Additional.BartenderBuyNormalHP");
                        itemPrices[i] = 16;
                        break;
                    case 6:
                        itemImagesBack[i].sprite = consumablesSprites[5];
                        itemDescriptions[i] = Assets.SimpleLocalization.LocalizationManager.Localize("Additional.BartenderRemoveRandomDebuff");
                        // These two costs grow in BuyItem (+40 per debuff removal, doubled per
                        // refresh), and are read fresh each time the bar is set.
                        itemPrices[i] = GameManager.instance.runSettings.currentBarDebuffRemoveCost;
                        break;
                    case 7:
                        itemImagesBack[i].sprite = consumablesSprites[6];
                        itemDescriptions[i] = Assets.SimpleLocalization.LocalizationManager.Localize("Additional.BartenderRefresh");
                        itemPrices[i] = GameManager.instance.runSettings.currentBarRefreshCost;
                       break;
                }
                itemImages[i].sprite = itemImagesBack[i].sprite;
            }

            // Relic 13 cuts every slot's price by its value as a percent, e.g. value 20 on 30 →
            // 24. It procs once per slot.
            if(GameManager.instance.runSettings.currentRelics.Contains(13))
            {
                itemPrices[i] = Mathf.RoundToInt(itemPrices[i] * (1f - GameManager.instance.GetRelicValue(13) * 0.01f));
                GameManager.instance.procketRelics.RelicProcked(13, 2f);
            }

            // Relic 250 applies after relic 13, so the discounts multiply: with value 10, 24 →
            // 21.6 → 22.
            if (GameManager.instance.runSettings.currentRelics.Contains(250))
            {
                itemPrices[i] = Mathf.RoundToInt(itemPrices[i] * (1f - GameManager.instance.GetRelicValue(250) * 0.01f));
                GameManager.instance.procketRelics.RelicProcked(250, 2f);
            }
        }
        Debug.Log("END Set all items in bar");
    }
    /// <summary>
    /// Draws one relic per slot, each slot with its own tier order. Slot 0 tries common, uncommon,
    /// rare, then epic. Slot 1 tries uncommon, rare, epic, then common. Slot 2 tries rare, epic,
    /// uncommon, then common. Epic only appears by fallback. Each pick is removed from its pool, so
    /// the three are distinct unless the pools run dry and ID 238 fills several slots.
    /// </summary>
    private int[] GetThreeRelics()
    {
        int[] potenialRelics = new int[3];
        SortByRarity();

        if (commonRelics.Count > 0)
        {
            potenialRelics[0] = commonRelics[Random.Range(0, commonRelics.Count)];
            commonRelics.Remove(potenialRelics[0]);
            rarity[0] = 0;
        }
        else if (uncommonRelics.Count > 0)
        {
            potenialRelics[0] = uncommonRelics[Random.Range(0, uncommonRelics.Count)];
            uncommonRelics.Remove(potenialRelics[0]);
            rarity[0] = 1;
        }
        else if(rareRelics.Count > 0)
        {
            potenialRelics[0] = rareRelics[Random.Range(0, rareRelics.Count)];
            rareRelics.Remove(potenialRelics[0]);
            rarity[0] = 2;
        }
        else if(epicRelics.Count > 0)
        {
            potenialRelics[0] = epicRelics[Random.Range(0, epicRelics.Count)];
            epicRelics.Remove(potenialRelics[0]);
            rarity[0] = 3;
        }
        else //backup for if there are no relics left to buy from in bar
        {
            potenialRelics[0] = 238;//refresh bar
            rarity[0] = 0;
        }


        if (uncommonRelics.Count > 0)
        {
            potenialRelics[1] = uncommonRelics[Random.Range(0, uncommonRelics.Count)];
            uncommonRelics.Remove(potenialRelics[1]);
            rarity[1] = 1;
        }
        else if(rareRelics.Count > 0)
        {
            potenialRelics[1] = rareRelics[Random.Range(0, rareRelics.Count)];
            rareRelics.Remove(potenialRelics[1]);
            rarity[1] = 2;
        }
        else if(epicRelics.Count > 0)
        {
            potenialRelics[1] = epicRelics[Random.Range(0, epicRelics.Count)];
            epicRelics.Remove(potenialRelics[1]);
            rarity[1] = 3;
        }
        else if (commonRelics.Count > 0)
        {
            potenialRelics[1] = commonRelics[Random.Range(0, commonRelics.Count)];
            commonRelics.Remove(potenialRelics[1]);
            rarity[1] = 0;
        }
        else //backup for if there are no relics left to buy from in bar
        {
            potenialRelics[1] = 238;//refresh bar
            rarity[1] = 0;
        }


        if (rareRelics.Count > 0)
        {
            potenialRelics[2] = rareRelics[Random.Range(0, rareRelics.Count)];
            rareRelics.Remove(potenialRelics[2]);
            rarity[2] = 2;
        }
        else if(epicRelics.Count > 0)
        {
            potenialRelics[2] = epicRelics[Random.Range(0, epicRelics.Count)];
            epicRelics.Remove(potenialRelics[2]);
            rarity[2] = 3;
        }
        else if(uncommonRelics.Count > 0)
        {
            potenialRelics[2] = uncommonRelics[Random.Range(0, uncommonRelics.Count)];
            uncommonRelics.Remove(potenialRelics[2]);
            rarity[2] = 1;
        }
        else if (commonRelics.Count > 0)
        {
            potenialRelics[2] = commonRelics[Random.Range(0, commonRelics.Count)];
            commonRelics.Remove(potenialRelics[2]);
            rarity[2] = 0;
        }
        else //backup for if there are no relics left to buy from in bar
        {
            potenialRelics[2] = 238;//refresh bar
            rarity[2] = 0;
        }

        for (int i = 0; i < 3; i++)
        {
            // Each relic slot's outline takes its tier color.
            rarityOutlines[i].effectColor = rarityColors[rarity[i]];
        }

        for (int i =0; i < potenialRelics.Length; i++)
        {
            // Clears the curse flag for every chosen ID, including fallback 238; isRelicCursed is
            // indexed by relic ID.
            GameManager.instance.runSettings.isRelicCursed[potenialRelics[i]] = false;
        }

        return potenialRelics;
    }
    /// <summary>
    /// Shows the info cloud over the given slot with its description and price. Slot 100 is a
    /// sentinel that only hides the cloud, and BuyItem uses it after a purchase.
    /// </summary>
    public void ItemSelected(int itemPosId)
    {
        if (itemPosId == 100)
        {
            infoTextCloud.SetActive(false);
            return;
        }

        audioSource.PlayOneShot(clickSound);
        infoTextCloud.SetActive(true);
        // The cloud follows the slot horizontally and keeps its own height.
        infoTextCloud.transform.position =
            new Vector3(itemImagesBack[itemPosId].transform.position.x,
            infoTextCloud.transform.position.y, 0f);
        
        infoText.text = itemDescriptions[itemPosId];

        // Only the "is that all" line is replaced, so moving from the ready button to an item
        // picks one of three lines, each with about a one-third chance.
        if(bartenderText.text == Assets.SimpleLocalization.LocalizationManager.Localize("Additional.BartenderIsThatAll"))
        {
            float randomNumber = Random.Range(0f, 1f);
            if(randomNumber > 0.66f)
            {
                bartenderText.text = Assets.SimpleLocalization.LocalizationManager.Localize("Additional.BarRandomSentence2");
            }
            else if(randomNumber > 0.33f)
            {
                bartenderText.text = Assets.SimpleLocalization.LocalizationManager.Localize("Additional.BarRandomSentence3");
            }
            else
            {
                bartenderText.text = Assets.SimpleLocalization.LocalizationManager.Localize("Additional.BarRandomSentence4");
            }
        }

        // Any held free upgrade shows a price of 0, matching BuyItem, which spends a free upgrade
        // instead of coins whenever one is held.
        if(GameManager.instance.runSettings.freeUpgrades > 0)
        {
            priceText.text = "0";
        }
        else
        {
            priceText.text = itemPrices[itemPosId].ToString();
        }
    }
    /// <summary>
    /// Tries to buy the given slot. Any refusal falls through to the negative sound: too few coins,
    /// a sold slot, or a consumable that would have no effect.
    /// </summary>
    public void BuyItem(int itemPosId)
    {
        Debug.Log("Buy item in bar");
        bool hasDebuff = false;
        // hasDebuff is true if any relic from allNegativeRelics is held; it gates slot 6.
        for(int i =0; i < GameManager.instance.allNegativeRelics.Count; i++)
        {
            if (GameManager.instance.runSettings.currentRelics.Contains(GameManager.instance.allNegativeRelics[i]))
            {
                hasDebuff = true;
            }
            
        }

        // The slot is affordable if its price is at most the coin count, or if relic 47 is held
        // and a free upgrade remains.
        if (itemPrices[itemPosId] <= GameManager.instance.runSettings.coins || 
            (GameManager.instance.runSettings.currentRelics.Contains(47) && GameManager.instance.runSettings.freeUpgrades > 0))
        {
            // Sold slots are recognized only by their localized SoldOut description.
            if(itemDescriptions[itemPosId] != Assets.SimpleLocalization.LocalizationManager.Localize("Additional.SoldOut"))
            {
                // Refuses energy when energy is full, normal HP when at max, and debuff removal
                // with no debuff. Soul HP and relic slots have no such check.
                if(!(itemPosId == 3 && GameManager.instance.runSettings.currentEnergy >= GameManager.instance.playerAttack.maxEnergy) &&
                    !(itemPosId == 5 && GameManager.instance.runSettings.playerHealthHolder >= GameManager.instance.runSettings.playerMaxHP) &&
                    !(itemPosId == 6 && hasDebuff == false))
                {
                    GameManager.instance.statCounter.StatChange((int)StatCounter.posStatEnum.itemsBought, 1);
                    audioSource.PlayOneShot(confirmSound);
                    if (GameManager.instance.runSettings.currentRelics.Contains(9))
                    {
                        GameManager.instance.runSettings.piggyBroken = true;
                        piggyImage.sprite = brokenPiggySprite;
                    }

                    // A free upgrade is spent first even when coins would cover the price; coins
                    // are charged only when none are left.
                    if (GameManager.instance.runSettings.freeUpgrades > 0)
                    {
                        GameManager.instance.runSettings.freeUpgrades -= 1;
                    }
                    else
                    {
                        GameManager.instance.currency.AddCurrency(-itemPrices[itemPosId],1);
                    }

                    // The slot is marked sold before the switch. A refresh from slot 7 then
                    // rebuilds every slot, so slot 7 itself is buyable again afterwards.
                    itemDescriptions[itemPosId] = Assets.SimpleLocalization.LocalizationManager.Localize("Additional.SoldOut");
                    itemPrices[itemPosId] = 0;
                    if (itemPosId < 3)
                    { //relic pickup
                        itemImagesBack[itemPosId].sprite = notAvailableBig;
                        itemImages[itemPosId].sprite = notAvailableBig;
                        // The bought relic joins currentRelics, which SortByRarity excludes, so
                        // later draws will not offer it again.
                        GameManager.instance.runSettings.currentRelics.Add(threeRelics[itemPosId]);
                        GameManager.instance.OnPickUpRelics(threeRelics[itemPosId]);
                    }
                    else
                    {//item buy
                        itemImagesBack[itemPosId].sprite = notAvailableSmall;
                        itemImages[itemPosId].sprite = notAvailableSmall;
                        switch (itemPosId)
                        {
                            case 3: //buy full energy
                                // Fills energy by adding exactly the missing amount.
                                GameManager.instance.playerAttack.ChangeEnergyAmount(GameManager.instance.playerAttack.maxEnergy - GameManager.instance.runSettings.currentEnergy);
                                break;
                            case 4: //buy full HP
                                GameManager.instance.playerHealth.HealthChange(0, 1, 0);
                                break;
                            case 5: //buy full normal HP
                                GameManager.instance.playerHealth.HealthChange(1, 0, 0);
                                break;
                            case 6: //remove debuff
                                List<int> possibleDebuffsToRemove = new List<int>();
                                for(int i =0; i < GameManager.instance.allNegativeRelics.Count; i++)
                                {
                                    if (GameManager.instance.runSettings.currentRelics.Contains(GameManager.instance.allNegativeRelics[i]))
                                    {
                                        possibleDebuffsToRemove.Add(GameManager.instance.allNegativeRelics[i]);
                                    }
                                }
                                // The list is non-empty here because the check above refuses slot
                                // 6 when no debuff is held.
                                int relicToRemove = possibleDebuffsToRemove[Random.Range(0, possibleDebuffsToRemove.Count)];
                                GameManager.instance.runSettings.currentRelics.Remove(relicToRemove);
                                Debug.Log("BAR random debuff removed - ID: " + relicToRemove.ToString());
                                // Each removal makes the next bar setup price debuff removal 40
                                // higher.
                                GameManager.instance.runSettings.currentBarDebuffRemoveCost += 40;
                                break;
                            case 7: //refresh bar
                                // Doubled before SetAllItems so the rebuilt slot 7 already shows
                                // the new cost, e.g. 20 → 40.
                                GameManager.instance.runSettings.currentBarRefreshCost *= 2;
                                SetAllItems();
                                Debug.Log("BAR refresh bar with the Big Tip");
                                break;
                            
                            default:
                                break;
                        }
                    }

                    // With relic 158, buying the last of the three relics refreshes the whole bar
                    // for free.
                    if (GameManager.instance.runSettings.currentRelics.Contains(158))
                    {
                        bool refresh = true;
                        for (int i = 0; i < 3; i++) 
                        {
                            if (itemDescriptions[i] != Assets.SimpleLocalization.LocalizationManager.Localize("Additional.SoldOut")) 
                            {
                                refresh = false;
                            }
                        }
                        if(refresh)
                        {
                            SetAllItems();
                            GameManager.instance.procketRelics.RelicProcked(158, 2f);
                        }
                    }

                    // This runs after the relic 158 refresh, so when that refresh fires in this
                    // purchase the relic slots are no longer sold and the achievement is not
                    // unlocked.
                    if (GameManager.instance.isSteamBuild && !GameManager.instance.runSettings.anyPositiveModifierEnabled)
                    {
                        bool alllSold = true;
                        for (int i = 0; i < 3; i++)
                        {
                            if (itemDescriptions[i] != Assets.SimpleLocalization.LocalizationManager.Localize("Additional.SoldOut"))
                            {
                                alllSold = false;
                            }

                        }
                        if (alllSold)
                        {
                            GameManager.instance.steamIntegration.UnlockAchievement("ACH_BuyEverythingInBar");
                        }
                    }
                    // Hides the info cloud through the 100 sentinel.
                    ItemSelected(100);

                    Debug.Log("END Buy item in bar");
                    return;
                }
                
            }
        }

        audioSource.PlayOneShot(negativeSound);
        Debug.Log("END Buy item in bar");
    }

    public void ReadyButtonSelected()
    {
        infoTextCloud.SetActive(false);
        bartenderText.text = Assets.SimpleLocalization.LocalizationManager.Localize("Additional.BartenderIsThatAll");
    }


    /// <summary>
    /// Cycles bartenderSprites 0–3 at 0.1 s each, so the array needs four sprites. The inner loop
    /// bound draws a new 1–3 on every check, which gives 1 pass with chance 1/3, 2 passes with 4/9
    /// and 3 passes with 2/9. Each burst is followed by a random pause of 0–2 s.
    /// </summary>
    private IEnumerator BartenderAnim()
    {
        while (animaterBartender)
        {
            for(int j =0; j < Random.Range(1,4); j++)
            {
                for (int i = 0; i < 4; i++)
                {
                    bartenderImage.sprite = bartenderSprites[i];
                    yield return new WaitForSeconds(0.1f);
                }
            }

            yield return new WaitForSeconds(Random.Range(0f, 2f));
        }
    }
    private IEnumerator BartenderBlink()
    {
        while (animaterBartender)
        {
            bartenderBlinkImage.SetActive(true);
            yield return new WaitForSeconds(0.1f);
            bartenderBlinkImage.SetActive(false);

            // About one blink in five is doubled.
            if(Random.Range(0f, 1f) > 0.8)
            {
                yield return new WaitForSeconds(0.1f);
                bartenderBlinkImage.SetActive(true);
                yield return new WaitForSeconds(0.1f);
                bartenderBlinkImage.SetActive(false);
            }

            yield return new WaitForSeconds(Random.Range(1f, 3f));
        }
    }


    /// <summary>
    /// Rebuilds the four tier pools from the unlocked relic IDs, skipping anything excluded, owned,
    /// gem-specific, outfit-specific, outfit- or run-disabled, or negative. The tier comes from an
    /// exact string match on the relic's weight text. Any other string, such as "0.50", drops the
    /// relic from the bar entirely.
    /// </summary>
    private void SortByRarity()
    {
        int[] allUnlockedRelicsIDs = GameManager.instance.GetUnlockedRelicIDs();

        commonRelics = new List<int>();
        uncommonRelics = new List<int>();
        rareRelics = new List<int>();
        epicRelics = new List<int>();

        for (int i = 0; i < allUnlockedRelicsIDs.Length; i++)
        {
            // The outfit-disabled list is read at selectedOutfitNum, so that index must be valid
            // for outfitDissabledRelics.
            if(relicsNotAvailableInBar.Contains(allUnlockedRelicsIDs[i]) == false && //special relics that should not appear in bar. most of them also have an alternative
                GameManager.instance.gemSpecificRelics.Contains(allUnlockedRelicsIDs[i]) == false && //relics unlocked only with gems
                GameManager.instance.runSettings.outfitDissabledRelics[GameManager.instance.runSettings.selectedOutfitNum].Contains(allUnlockedRelicsIDs[i]) == false && //avoid relics dissabled by outfits
                GameManager.instance.runSettings.runDissabledRelics.Contains(allUnlockedRelicsIDs[i]) == false && //avoid relics dissabled by modifiers
                GameManager.instance.runSettings.currentRelics.Contains(allUnlockedRelicsIDs[i]) == false && //avoid relics currently owened by player
                GameManager.instance.runSettings.outfitSpecificRelics[0].Contains(allUnlockedRelicsIDs[i]) == false && //avoid agartha gem relics
                GameManager.instance.runSettings.outfitSpecificRelics[1].Contains(allUnlockedRelicsIDs[i]) == false && //avoid conduit gem relics
                GameManager.instance.runSettings.outfitSpecificRelics[2].Contains(allUnlockedRelicsIDs[i]) == false && //avoid vita gem relics
                GameManager.instance.allNegativeRelics.Contains(allUnlockedRelicsIDs[i]) == false) //debuff relics that enemies give you
            {
                switch (GameManager.instance.GetRelicTexts(allUnlockedRelicsIDs[i])[2])
                {
                    case "2":
                        {
                            commonRelics.Add(allUnlockedRelicsIDs[i]);
                            break;
                        }
                    case "0.5":
                        {
                            uncommonRelics.Add(allUnlockedRelicsIDs[i]);
                            break;
                        }
                    case "0.25":
                        {
                            rareRelics.Add(allUnlockedRelicsIDs[i]);
                            break;
                        }
                    case "0.1":
                        {
                            epicRelics.Add(allUnlockedRelicsIDs[i]);
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
        }
    }
}
