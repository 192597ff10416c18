using UnityEngine;

/// <summary>
/// This is an empty skeleton with Unity's standard event methods and no behaviour.
/// </summary>
public class Template : MonoBehaviour 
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
}
