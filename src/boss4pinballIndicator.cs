using UnityEngine;

public class boss4pinballIndicator : MonoBehaviour
{
    public GameObject arrow; //the actual pointer
    public GameObject bullet; //the projectile in the scene
    public GameObject boss; //to show direction where it needs to go
    void Update()
    {
        if (!bullet) //if bullet is not in scene, dont do anyting
        {
            return;
        }

        transform.position = bullet.transform.position;
        // Aims one unit above the boss's pivot.
        Vector3 dir = boss.transform.position + Vector3.up - transform.position; 
        Quaternion rot = Quaternion.LookRotation(dir); //create rotation for said direction

        // The LookRotation pitch is mapped onto Z, mirrored by 180 degrees when the target is to
        // the left.
        if(dir.x > 0f)
        {
            arrow.transform.eulerAngles = new Vector3(0, 0, -rot.eulerAngles.x); //just need rotation on singular axis
        }
        else
        {
            arrow.transform.eulerAngles = new Vector3(0, 0, rot.eulerAngles.x + 180f);
        }
    }
}
