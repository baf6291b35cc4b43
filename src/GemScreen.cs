/*
 * Shows the gem unlock screen for one ability. If that ability's gem entry is -1 or lower, it is
 * set to 0, its sprite is shown, 10000 plus the ability number is queued in newStuff (ability 3
 * gives 10003), and the shard count is hidden. Closing the menu clears the room.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GemScreen : MonoBehaviour
{
    Animator myAnim;
    public int abilityNumInProccess;
    [Space(10)]
    public Sprite[] gemSprites;
    public Sprite shardsSprite;
    public Image gemImage;
    public TextMeshProUGUI shardCountText;
  
  void Start()
  {
    myAnim = GetComponent<Animator>();   
  }

  public void OpenGemScreen(int abilityNum)
  {
    myAnim.SetInteger("ActionNum", 1);
    abilityNumInProccess = abilityNum;
    SetGemSpritesAndNumbers();
  }

  void SetGemSpritesAndNumbers()
  {
    if (GameManager.instance.saveLoad.unlockedGems[abilityNumInProccess] <= -1)
    {
      GameManager.instance.saveLoad.unlockedGems[abilityNumInProccess] = 0;
      gemImage.sprite = gemSprites[abilityNumInProccess];
      
      GameManager.instance.newStuff.Add(10000 + abilityNumInProccess);
      shardCountText.gameObject.SetActive(false);
    }
  }

  public void CloseGemMenu()
  {
    FindObjectOfType<Stairs>().RoomCleared();
  }
}
