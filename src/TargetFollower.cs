using UnityEngine;

public class TargetFollower : MonoBehaviour
{
	public GameObject[] targets;
	
	// Update is called once per frame
	void Update()
	{
		Vector3 position = Vector3.zero;
		int count = 0;
		for(int i = 0; i < targets.Length; i++)
		{
			if(targets[i] != null)
			{
				position += targets[i].transform.position;
				count++;
			}
		}
		// An empty array, or one with no assigned target, leaves the follower where it is.
		if(count == 0)
		{
			return;
		}
		// The division uses the number of assigned targets.
		position /= count;
		transform.position = position;
	}
}
