using UnityEngine;

public class PowerUp : MonoBehaviour 
{
	public string title;
	
	public float healthAdd;
	public float knockbackAdd;
	public float fireRateAdd;
	public float projectileSpeedAdd;
	public float speedAdd;
	public int scoreAdd;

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
	/// OnTriggerStay lets a player already standing on the power-up collect it once its cooldown
	/// allows.
	/// </summary>
	void OnTriggerStay(Collider other)
	{
		Player player = other.transform.GetComponent<Player>();
		if(player != null)
		{
			if(!player.CanCollectPowerUp)
				return;
				
			GameManager.Instance.CreateActionText(this.title, transform.position, player.Color);
			
			// The health setter clamps to 0..1, and the Score setter can end the round. The fire rate
			// adds shots per second, the inverse of the laser cooldown.
			player.CurrentHealth += healthAdd;
			player.normalWalkingSpeed += speedAdd;
			player.laserKnockback += knockbackAdd;
			player.laserCooldown = 1 / (1 / player.laserCooldown + fireRateAdd);
			player.Score += scoreAdd;
			
			if(player.sfxPowerUp != null)
				AudioSource.PlayClipAtPoint(player.sfxPowerUp, Camera.main.transform.position, 0.5f);
			
			Destroy(gameObject);
		}
	}
}
