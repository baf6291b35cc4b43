/*
 * Keeps three rows of heart icons under this object in step with GameManager's run numbers: normal
 * hearts for max HP with inner fills for current HP, then soul hearts and temporary hearts. Awake
 * asks GameManager to set max HP. Nothing here polls the numbers, so UpdateUI must be called
 * whenever they change. Each call adds missing hearts from the prefabs, gives kept hearts
 * ActionNum 1 and trims extras from the end. Normal hearts are destroyed at once, while soul and
 * temporary ones get ActionNum 2 and are destroyed a second later by DestroyDelay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HealthUI : MonoBehaviour
{
    //heart adding
	public List<Animator> normalHeartsList = new List<Animator>();
	/// <summary>
	/// Animator on child 0 of each normal heart, kept index-aligned with normalHeartsList, so both
	/// lists are added to and removed from together.
	/// </summary>
	List<Animator> normalInnerHeartsList = new List<Animator>();
	
	List<Animator> soulHeartsList = new List<Animator>();
	
	List<Animator> temporaryHeartsList = new List<Animator>();
	
	//heart prefabs
	public GameObject normalHeart;
	public GameObject soulHeart;
	public GameObject temporaryHealth;
	
	void Awake()
	{
		//set max health
		if(GameManager.instance != null)
		{
			GameManager.instance.SetPlayerMaxHP();
		}
		
	}

    /// <summary>
    /// Reads GameManager.instance.runSettings with no null check, so the manager must exist when
    /// this is called.
    /// </summary>
    public void UpdateUI()
    {
	    //remove target hearts
			    for(int i = normalHeartsList.Count - 1; i >= 0; i--)
			    {
				    // Removes from the end only while the count exceeds playerMaxHP; e.g. 6 hearts
				    // and max 4 removes two, and the remaining iterations do nothing.
				    if(normalHeartsList.Count > GameManager.instance.runSettings.playerMaxHP)
				    {
					    GameObject heartToRemove = normalHeartsList[normalHeartsList.Count - 1].gameObject;
					    
					    normalHeartsList.Remove(normalHeartsList[normalHeartsList.Count - 1]);
					    normalInnerHeartsList.RemoveAt(normalInnerHeartsList.Count - 1);
						
						Destroy(heartToRemove);
				    }	
			    }	
		    
		    //add target hearts
			    for(int i = 0; i < GameManager.instance.runSettings.playerMaxHP; i++)
			    {
				    if(normalHeartsList.Count < GameManager.instance.runSettings.playerMaxHP)
				    {
					    GameObject newHeart = Instantiate(normalHeart, transform);
					    
					    normalHeartsList.Add(newHeart.GetComponent<Animator>());
						normalInnerHeartsList.Add(newHeart.transform.GetChild(0).GetComponent<Animator>());

                        normalHeartsList[i].SetInteger("ActionNum", 1);
                    }


				    normalHeartsList[i].SetInteger("ActionNum", 1);

				    if(normalInnerHeartsList[i])
				    {
						// Indices below playerHealthHolder get inner ActionNum 1 and the rest 2;
						// e.g. max 5 and holder 3 gives three hearts at 1 and two at 2.
						if(GameManager.instance.runSettings.playerHealthHolder > i)
						{
							normalInnerHeartsList[i].SetInteger("ActionNum", 1);
						}
						else
						{
							normalInnerHeartsList[i].SetInteger("ActionNum", 2);
						}
						
						
				    }
			    }
		    
		    //soul hearts here 
			    for(int i = 0; i < GameManager.instance.runSettings.playerSoulHP; i++)
			    {
				    
				    if(soulHeartsList.Count < GameManager.instance.runSettings.playerSoulHP)
				    {
					    GameObject newHeart = Instantiate(soulHeart, transform);
					    
					    soulHeartsList.Add(newHeart.GetComponent<Animator>());
						soulHeartsList[i].SetInteger("ActionNum", 1);
				    }
				    
				    // Only reached while playerSoulHP is above zero; e.g. 3 soul hearts and
				    // playerSoulHP 1 pops the last two on the first pass, and later passes do not
				    // run.
				    if(GameManager.instance.runSettings.playerSoulHP < soulHeartsList.Count)
				    {
					    while(GameManager.instance.runSettings.playerSoulHP < soulHeartsList.Count)
					    {
					    soulHeartsList[soulHeartsList.Count - 1].SetInteger("ActionNum", 2);
					    
					    StartCoroutine(DestroyDelay(soulHeartsList[soulHeartsList.Count - 1].gameObject));
					    
					    soulHeartsList.Remove(soulHeartsList[soulHeartsList.Count - 1]);
					    }
				    }
				    else
				    {
						soulHeartsList[i].SetInteger("ActionNum", 1);
				    }


			    }

			    // The loop above does not run when playerSoulHP is zero or less, so this clears
			    // every remaining soul heart.
			    if(GameManager.instance.runSettings.playerSoulHP <= 0 && soulHeartsList.Count > 0)
			    {
					for(int i = soulHeartsList.Count - 1; i > -1; i--)
				    { 
						soulHeartsList[i].SetInteger("ActionNum", 2);
						
						StartCoroutine(DestroyDelay(soulHeartsList[i].gameObject));
						soulHeartsList.Remove(soulHeartsList[i]);
					} 
				    
			    }
		    
		    //temp hp hearts here 
			    for(int i = 0; i < GameManager.instance.runSettings.playerTemporaryHP; i++)
			    {
				    
				    if(temporaryHeartsList.Count < GameManager.instance.runSettings.playerTemporaryHP)
				    {
					    GameObject newHeart = Instantiate(temporaryHealth, transform);
					    
					    temporaryHeartsList.Add(newHeart.GetComponent<Animator>());
						temporaryHeartsList[i].SetInteger("ActionNum", 1);
				    }
				
				    if(GameManager.instance.runSettings.playerTemporaryHP < temporaryHeartsList.Count)
				    {
					    while(GameManager.instance.runSettings.playerTemporaryHP < temporaryHeartsList.Count)
					    {
					    temporaryHeartsList[temporaryHeartsList.Count - 1].SetInteger("ActionNum", 2);
					    
					    StartCoroutine(DestroyDelay(temporaryHeartsList[temporaryHeartsList.Count - 1].gameObject));
					    
					    temporaryHeartsList.Remove(temporaryHeartsList[temporaryHeartsList.Count - 1]);
					    }
				    }
				    else
				    {
						temporaryHeartsList[i].SetInteger("ActionNum", 1);
				    }


			    }

			    // Same clearing for temporary hearts, here only when playerTemporaryHP is exactly
			    // zero.
			    if(GameManager.instance.runSettings.playerTemporaryHP == 0 && temporaryHeartsList.Count > 0)
			    {
					for(int i = temporaryHeartsList.Count - 1; i > -1; i--)
				    { 
						temporaryHeartsList[i].SetInteger("ActionNum", 2);
						
						StartCoroutine(DestroyDelay(temporaryHeartsList[i].gameObject));
						temporaryHeartsList.Remove(temporaryHeartsList[i]);
					} 
				    
			    }
		
		
    }

    /// <summary>
    /// Waits one second so the heart's ActionNum 2 animation can play before the object goes; the
    /// heart is already out of its list by then.
    /// </summary>
    IEnumerator DestroyDelay(GameObject heartToDestroy)
    {
		yield return new WaitForSeconds(1);
		
		Destroy(heartToDestroy);
    }
}
