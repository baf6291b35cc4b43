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
		for(int i = 0; i < targets.Length; i++)
		{
			if(targets[i] != null)
			{
				position += targets[i].transform.position;
			}
		}
		// The division uses the full array length.
		position /= targets.Length;
		transform.position = position;
	}
}
