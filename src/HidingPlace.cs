using UnityEngine;

public class HidingPlace : MonoBehaviour 
{
	// Use this for initialization
	void Awake ()
	{
	
	}
	
	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}
	
	/// <summary>
	/// This is a counter, not a flag, so overlapping shelters keep the player covered until they
	/// leave the last one.
	/// </summary>
	void OnTriggerEnter(Collider other)
	{
		Player player = other.GetComponent<Player>();
		if(player != null)
		{
			player.HidingPlaceValue++;
		}
	}
	
	void OnTriggerExit(Collider other)
	{
		Player player = other.GetComponent<Player>();
		if(player != null)
		{
			player.HidingPlaceValue--;
		}
	}
}
