/*
 * Shows the title screen with the cursor hidden and fills the description's format placeholders
 * with the GameManager prefab's timeLeft and winScore. It quits on escape or joystick button 6 and
 * loads the Game scene on a start input.
 */
using UnityEngine;


public class TitleScreen : MonoBehaviour
{
	public GameManager gameManagerPrefab;
	public TextMesh descriptionText;

	// Use this for initialization
	void Awake () 
	{
		Screen.showCursor = false;
	}
	
	// Use this for initialization
	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
		descriptionText.text = string.Format(descriptionText.text, gameManagerPrefab.timeLeft, gameManagerPrefab.winScore);
		
		if(Input.GetKey("escape") || Input.GetKeyDown("joystick button 6"))
		{
			Application.Quit();
			return;
		}
		
		if(Input.GetKeyDown("joystick button 7")
			|| Input.GetButtonDown("Player1Action1")
			|| Input.GetButtonDown("Player2Action1") 
			|| Debug.isDebugBuild && Input.GetKeyDown("space"))
		{
			Application.LoadLevel("Game");
		}
	}
	
	void OnGUI()
	{
	}
}
