using UnityEngine;

public class TargetFollower : MonoBehaviour
{
	public GameObject[] targets;
	
	// Update is called once per frame
	void Update()
	{
		// An empty array returns early, so the division by the length below never runs with zero.
		if(targets.Length == 0)
		{
			return;
		}
		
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
		if(count == 0)
		{
			return;
		}
		// The division uses the number of assigned targets.
		position /= count;
		transform.position = position;
	}
}
