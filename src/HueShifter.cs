/*
 * When rainbows is set at start, a per-frame coroutine tints the Text's material with a cycling
 * hue at full saturation and brightness until rainbows is cleared.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HueShifter : MonoBehaviour
{

	Text label;
	public float Speed = 1f;
	public bool rainbows;
	
    // Start is called before the first frame update
    void Start()
    {
        label = GetComponent<Text>();
		
		if(rainbows)
		{
			label.color = Color.white;
			StartCoroutine("Rainbows");
		}
    }

	IEnumerator Rainbows()
	{
		
		while(rainbows)
		{
			 // Hue ping-pongs over 0 to 1, so at Speed 1 a sweep up and back takes two seconds.
			 label.material.SetColor ("_Color", HSBColor.ToColor (new HSBColor (Mathf.PingPong (Time.time * Speed, 1), 1, 1)));
			 
			 yield return null;
		}
	}
	



}
