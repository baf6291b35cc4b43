/*
 * Holds tutorial checkpoint data: the next target, a checkpoint number and a last-target flag.
 */
using UnityEngine;

public class GroundTarget : MonoBehaviour
{
    public GameObject nextTarget;
    TutorialLevel tutorialLevel;
    public float checkPointNum;
    public bool isLastTarget;

    void Start()
    {
        tutorialLevel = FindObjectOfType<TutorialLevel>();
    }
}
