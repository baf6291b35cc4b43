/*
 * Drives an enemy's HP slider. StartFunc must run before anything else here touches the bar, since
 * it finds the fill image, sets the slider range to maxHP and caches the RectTransform that Update
 * mirrors. UpdateHpBar shows the current value and recolors the fill by HP fraction, and it hides
 * the bar at zero or below. RefillHpBar sets a new maximum and animates the bar back up from
 * empty.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class EnemyHealth : MonoBehaviour
{
    public UnityEvent ReviveFunction;
    public bool canBeRevived = true;
    public bool isAlive;
    public bool playDeath;
    public bool isBeingRevived;
    [Space(10)]
    [Header("HEALTH")]
    public float maxHP;
    [Space(10)]
    [Header("HP BAR")]
    public Slider slider;
    public Image fill;
    public RectTransform rectT;
    public string lastDamagedBy;

    public float deadListDelayTime = 1;
    // Start is called before the first frame update
    void Start()
    {
        isAlive = false;
    }

    // Update is called once per frame
    void Update()
    {
        // rectT stays null until StartFunc runs, so mirroring waits for it.
        if (!rectT)
            return;

        // The bar's x scale copies the sign of the enemy's x scale, so a mirrored enemy gets a
        // mirrored bar rect.
        if (transform.localScale.x <0)
        {
            rectT.localScale = new Vector3(-0.01f, 0.01f, 1);
        }
        else
        {
            rectT.localScale = new Vector3(0.01f, 0.01f, 1);
        }
    }

    public void StartFunc()
    {
        fill = slider.transform.Find("Fill Area").transform.Find("Fill").GetComponent<Image>();
        slider.maxValue = maxHP;
        rectT = slider.GetComponent<RectTransform>();
        UpdateHpBar(maxHP);
    }

    public void UpdateHpBar(float currentHp)
    {
        slider.value = currentHp;
        if (currentHp <= 0)
        {
            slider.gameObject.SetActive(false);
            StartCoroutine(deadListDelay());
            
            return;
        }

        HPBarColorChange(currentHp);

        // The relic roll runs on every call with HP above zero, so each non-lethal update has its
        // own chance to drop one coin.
        if (GameManager.instance.runSettings.currentRelics.Contains(2))
        {
            if (UnityEngine.Random.Range(0f,1f) < GameManager.instance.GetRelicValue(2))
            {
                GameManager.instance.currency.SpawnCoins(transform.position, 1);
                GameManager.instance.procketRelics.RelicProcked(2, 2);
            }
        }
        
    }

    private IEnumerator deadListDelay()
    {
        yield return null;
    }

    public void RefillHpBar(float newMaxHP)
    {
        maxHP = newMaxHP;
        slider.maxValue = maxHP;
        StartCoroutine(ReffilHpBarEnum());
    }

    private IEnumerator ReffilHpBarEnum()
    {
        slider.gameObject.SetActive(true);
        slider.value = 0;
        while (slider.value < slider.maxValue)
        {
            // Each frame adds one fortieth of the maximum, so the fill takes about 40 frames
            // whatever maxHP is. The final assignment then sets the value to exactly the maximum.
            slider.value += slider.maxValue/40;
            HPBarColorChange(slider.value);
            yield return null;
        }
        slider.value = slider.maxValue;

    }

    private void HPBarColorChange(float currentHp)
    {
        // Bands by HP fraction: at least half gets the first color, under a quarter the second,
        // and the rest the third. For example, 30 of 100 gives 0.3, which gets the third color.
        if (currentHp / maxHP >= 0.5f)
        {
            fill.color = new Color32(28, 236, 34, 255);
        }
        else if (currentHp / maxHP < 0.25f)
        {
            fill.color = new Color32(250, 52, 24, 255);
        }
        else if (currentHp / maxHP < 0.5f)
        {
            fill.color = new Color32(250, 134, 24, 255);
        }

    }

}
