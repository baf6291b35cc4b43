using System.Collections.Generic;
using UnityEngine;

public class CheatCodes : MonoBehaviour
{
    string[] cheatCode1; 
    string[] cheatCode2;

    int index;

    public AudioSource audio;
    public AudioClip cheatCodeSound;
    private List<string> currentCode = new List<string>();
    // Start is called before the first frame update
    void Start()
    {
        // The AudioSource created here replaces any one assigned in the inspector.
        audio = gameObject.AddComponent(typeof(AudioSource)) as AudioSource;
        // Codes are stored one key per entry.
        cheatCode1 = new string[] { "d", "e", "l", "e", "t", "e" };
        cheatCode2 = new string[] { "4", "5", "6", "7" };
        index = 0;
    }

    // Update is called once per frame
    void Update()
    {
    }
}
