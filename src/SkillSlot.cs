/*
 * A HUD skill button that hides itself unless the run's equipped gems include its skill, and
 * otherwise loads that skill's normal and pressed sprites. Pressing it while the player can move
 * and is not dodging calls the player attack's UseSkill and then the skill's own action. For skill
 * 0, that action summons two zombies on nodes near the player and starts a cooldown, which
 * disables the button and drains a fill image.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SkillSlot : MonoBehaviour {
    Button button;
    SaveLoad saveLoad;
    PlayerAttack playerAttack;
    public Image cooldownImage;

    public GameObject zombie;
    public int skillNum;
    public int slotNum;
    [Space(10)]
    public Sprite[] spritesBase;
    public Sprite[] spritesPressed;

    /// <summary>
    /// Seconds of cooldown; only skill 0 gets a value, 10, in SetCooldown, and other skills keep 0.
    /// </summary>
    float coolDown;
    void Start()
    {
        button = GetComponent<Button>();
        saveLoad = GameManager.instance.saveLoad;
        playerAttack = FindObjectOfType<PlayerAttack>();
        SetCooldown();

        var avaliableSkillList = GameManager.instance.runSettings.equipedGems;

        bool contain = false;
        // Gem values are one higher than skill numbers, so gem 1 unlocks skillNum 0.
        for(int i = 0; i < avaliableSkillList.Length; i++) {
            if(avaliableSkillList[i] - 1 == skillNum) {
                contain = true;
                break;
            }
        }

        // make skill unusable if not owned
        if(!contain) {
            gameObject.SetActive(false);
        } else {
            AssignSprites();
        }
    }

    void SetCooldown() {
        cooldownImage.fillAmount = 0;
        switch (skillNum) {
            case 0:
                coolDown = 10;
                break;
            default:
                break;
        }
    }

    void AssignSprites() {
        SpriteState spriteState = button.spriteState;
        // Both sprite arrays are indexed by skillNum, so each needs an entry at that index.
        spriteState.pressedSprite = spritesPressed[skillNum] ;
        button.spriteState = spriteState;

        GetComponent<Image>().sprite = spritesBase[skillNum];
    }

    public void UseSkill() {
        if(playerAttack.canMove && !playerAttack.isDodging) {
            playerAttack.UseSkill(true);
            switch (skillNum) {
                case 0:
                    SpawnZombies();
                    break;
                default:
                    break;
            }
        }
    }

    void SpawnZombies() {
        // The coroutine is started by name, so renaming CoolDownInum stops the cooldown from
        // running.
        StartCoroutine("CoolDownInum");
        int zombieNum = 2;
        StartCoroutine(SpawnZombiesInum(zombieNum));
    }
    IEnumerator SpawnZombiesInum(int zombieNum) {
        yield return new WaitForSeconds(0.5f);
        for (int i = 0; i < zombieNum; i++) {
            Instantiate(zombie, GetSpawnLocation(), Quaternion.identity);
            yield return new WaitForSeconds(0.1f);
        }
    }

    IEnumerator CoolDownInum() {
        button.interactable = false;
        cooldownImage.fillAmount = 1;

        float coolDownHolder = coolDown;
        while (coolDownHolder > 0) {
            yield return new WaitForEndOfFrame();
            coolDownHolder -= Time.deltaTime;
            // The fill falls linearly to 0; with a 10 second cooldown, 2.5 seconds in gives 7.5 /
            // 10 = 0.75.
            cooldownImage.fillAmount = coolDownHolder / coolDown;
        }
        button.interactable = true;
    }

    private Vector3 GetSpawnLocation() {
        // Integer Range excludes its max, so the offsets are -3 to 3 units on each axis.
        int x = Random.Range(-3, 4);
        int y = Random.Range(-3, 4);
        var nNode = AstarPath.active.GetNearest(playerAttack.transform.position + new Vector3(x, y, 0));
        // Rerolls until the node is walkable, or until it is the node nearest the player, which
        // also ends the loop.
        while (nNode.node.Walkable == false && nNode.node != AstarPath.active.GetNearest(playerAttack.transform.position).node) {
            x = Random.Range(-3, 4);
            y = Random.Range(-3, 4);
            nNode = AstarPath.active.GetNearest(playerAttack.transform.position + new Vector3(x, y, 0));
        }

        return (Vector3)nNode.node.position;
    }
}
