/*
 * Runs the tutorial room. After 2 seconds it shows controls step 2 and the first billboard. It
 * sets max HP to 2 and refills health every frame after any damage, moving the player back to the
 * last checkpoint given to ChangePastPositionPlayer (0.5 units above it), so the player cannot die
 * here. The ranged section respawns a charge pickup on the pressure plate every 1.5 s whenever the
 * previous one is gone.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TutorialLevel : MonoBehaviour
{
    public Animator controlsAnim;
    public Animator billboard1Anim;
    public GameObject rangedCharges;
    public GameObject rangedPresurePlate;

    public PlayerHealth playerHealth;
    public GameObject activeEnergyDrop;
    
  void Start()
  {
    StartCoroutine(StartInum());
    GameManager.instance.runSettings.playerMaxHP = 2;
    GameManager.instance.runSettings.playerHealthHolder = GameManager.instance.runSettings.playerMaxHP;
  }

  IEnumerator StartInum()
  {
    yield return new WaitForSeconds(2);
    controlsAnim.SetInteger("ActionNum", 2);
    billboard1Anim.Play("BillboardPopIn");
  }

  public void ButtonControl(int actionNum)
  {
    controlsAnim.SetInteger("ActionNum", actionNum);
  }

  public void ChangePastPositionPlayer(GameObject pos)
  {
    playerHealth.pastPosition = pos.transform.position + new Vector3(0,0.5f,0);
  }

  void Update()
  {
    if(GameManager.instance.runSettings.playerHealthHolder < GameManager.instance.runSettings.playerMaxHP)
    {
      GameManager.instance.runSettings.playerHealthHolder = GameManager.instance.runSettings.playerMaxHP;
      playerHealth.transform.position = playerHealth.pastPosition;
    }
  }

  public void RangedAttackPart()
  {
    StartCoroutine(RangedInum());
  }

  IEnumerator RangedInum()
  {
    yield return new WaitForSeconds(0.5f);
    while(this.enabled)
    {
      
      // A destroyed pickup compares equal to null in Unity, so a new one appears only after the
      // last one is used.
      if(activeEnergyDrop == null)
      {
        activeEnergyDrop = Instantiate(rangedCharges, rangedPresurePlate.transform.position, Quaternion.identity);
      }
      
      yield return new WaitForSeconds(1.5f);
    }
  }

}
