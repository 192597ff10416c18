/*
 * Keeps one music on/off setting across scene loads. The first instance survives loads; later
 * copies apply its setting to the new scene's camera audio and destroy themselves. M toggles the
 * setting.
 */
using UnityEngine;

//Keeps track of configuration which is persistent through all scenes

public class PersistentConfiguration : MonoBehaviour 
{
	public static PersistentConfiguration Instance { get { return instance; } }

	static PersistentConfiguration instance;
		
	bool music;
	protected bool Music
	{
		get 
		{
			return music;
		}
		set
		{
			music = value;
			RefreshMusicActivation();
		}
	}
	void RefreshMusicActivation()
	{
		// Expects the main camera to carry an AudioSource.
		Camera.main.GetComponent<AudioSource>().mute = !Instance.Music;
	}
	
	void Awake () 
	{
		if(instance != null && instance != this)
		{
			this.RefreshMusicActivation();
		
			Destroy(this.gameObject);
			return;
		}
		
		instance = this;
		DontDestroyOnLoad(this.gameObject);
		
		Music = true;
	}
	
	void Update()
	{
		if(Input.GetKeyDown(KeyCode.M))
			Music = !Music;
	}
}
