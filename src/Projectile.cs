using UnityEngine;

public class Projectile : MonoBehaviour
{
	public float speed;
	public float knockback;
	public float stun;
	public Vector2 direction;

	// Use this for initialization
	void Awake () 
	{
		
	}

	// Use this for initialization
	void Start () 
	{
		// Normalising makes speed alone set the force. The same direction scales the knockback in
		// the collision below.
		this.direction.Normalize();
		rigidbody.AddForce(direction * speed);
	}

	// Update is called once per frame
	void Update () 
	{
	}
	
	void OnCollisionEnter(Collision other)
	{
		Player player = other.transform.GetComponent<Player>();

		if(player != null)
		{
			player.DamagedByBullet(this.knockback * this.direction, this.stun);
		}
		
		// The projectile is removed on any collision, whether or not it hit a player.
		Destroy(gameObject);
	}
	
	
}
