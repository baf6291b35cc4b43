/*
 * When its pressure plate is pressed, marks a trap checkpoint and drops coins.
 */
using UnityEngine;

public class TrapRoomPiece : MonoBehaviour
{
    public PressurePlate presurePlate;
    public void PresurePlatePressed()
    {
        FindObjectOfType<GM_Traps>().CheckpointReached();
        // The integer Range excludes its maximum, so at level 3 this drops 2 to 7 coins.
        GameManager.instance.currency.SpawnCoins(presurePlate.transform.position, Random.Range(2, 5+GameManager.instance.runSettings.levelNumber));
    }
}
