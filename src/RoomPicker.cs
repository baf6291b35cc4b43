/*
 * On Awake, activates one randomly chosen room from the list and destroys all the others.
 */
using UnityEngine;

public class RoomPicker : MonoBehaviour {
    public GameObject[] rooms;

    private void Awake() {
        int rndRoom = Random.Range(0, rooms.Length);
        for (int i = 0; i < rooms.Length; i++) {
            if (i!=rndRoom) {
                Destroy(rooms[i]);
            } else {
                rooms[i].SetActive(true);
            }
        }
    }
}
