/*
 * Controls one player: reads that player's input each frame to move, aim and fire a laser, and
 * keeps a copy of its screen mesh on the other player's layer whose alpha shows how visible it is
 * to the opponent. Hiding places, stealth mode, collisions, shots and hits feed the counters
 * hidingPlaceValue and visibilityStack. Each setter recomputes the hidden state, which sets the
 * target alpha that Update fades toward. Health drains in sunlight, and reaching zero reports the
 * death to GameManager, as Score changes are reported too. GameManager assigns the layer, color,
 * score text and number before Start runs.
 */
using UnityEngine;
using System.Collections;

public class Player : MonoBehaviour
{
	#region Inspector Settings
	public int playerNumber = 1;

	public float stealthModeSpeed = 10;
	public float normalWalkingSpeed = 20;
	
	public float fadingSpeedToVisible = 4;
	public float fadingSpeedToInvisible = 2;

	public GameObject myScreenMesh;
	public GameObject visibilityMarker;
	public GameObject takingDamageIndicator;

	public Projectile projectilePrefab;
	
	public float laserKnockback = 10;
	
	public ParticleEmitter[] takingDamageIndicatorEmitters;
	public GameObject particleSystemHitPrefab;
	
	public GameObject laserCooldownVisual;
	public float laserCooldownVisualLengthPerSecond;
	public LineRenderer targetLine;
	public LineRenderer laserLine;
	public float laserCooldown = 0;
	public float laserVisibleTime = 0;
	public float laserHitEnemyCooldown = 0;
	public float laserHitEnemyVisibleTime = 0;
	public bool laserTargetLineOnlyVisibleByMe = true;
	public EaseType laserTargetLineEaseType;
	public float laserLineStartSize = 1;
	public EaseType laserLineVisibilityEasing;
	public float laserLineVisibilityTime = 1;
	public bool laserCanMove;
	public float immuneAgainstStunTime = 0.5f;
	public float sunlightDamagePerSecond = 0.2f;
	public float takingDamageMultiplier = 1;
	public float minAlpha = 0.1f;
	/// <summary>
	/// Aim-stick magnitude that must be exceeded before the target line shows and the trigger can
	/// fire.
	/// </summary>
	public float setDirectionDeathZone = 0.7f;
	public float secondsVisibleAfterCollision = 0.5f;
	/// <summary>
	/// Counts down in Update; until it reaches zero no sunlight damage is taken.
	/// </summary>
	public float invincibleTime = 0.5f;
	public bool canCollectPowerUpWhileOnCooldown;


	public AudioClip sfxDies;
	public AudioClip sfxPowerUp;
	public AudioClip sfxShoot;
	public AudioClip sfxHit;
	public AudioClip sfxLostScore;
	public AudioSource audioSourceHit;
	#endregion
	
	#region External Properties

	public float OtherScreenTargetAlpha { get; set; }
	public TextMesh ScoreText { get; set; }
	public Color Color { get; set; }
	public int MyScreenLayer { get; set; }
	public int OtherScreenLayer { get { return MyScreenLayer + 1; }}

	#endregion
	
	#region Internal Properties
	
	bool enemyAlreadyHit;
	public float laserLineVisibilityCountdown;
	GameObject otherScreenMesh;
	
	/// <summary>
	/// Number of HidingPlace triggers currently overlapped, kept up by their enter and exit events.
	/// </summary>
	public int hidingPlaceValue;
	/// <summary>
	/// Count of active reasons to be seen, such as touching the other player or a recent shot; each
	/// increment is paired with a later decrement through CountDownVisibilityStack.
	/// </summary>
	public int visibilityStack;
	
	bool stealthMode;
	float currentHealth;
	float otherScreenAlphaPercent;
	int score;
	float currentLaserCooldown;
	GameManager gameManager;
	
	#endregion


	// Use this for initialization
	void Start()
	{
		// This name is what GameManager shows in its win text.
		name = "Player " + playerNumber;
		
		this.myScreenMesh.renderer.material.color = this.Color;
		
		// The clone sits on OtherScreenLayer and carries the opponent's view of this player; its
		// own material copy lets its alpha change independently.
		otherScreenMesh = Instantiate(this.myScreenMesh) as GameObject;
		otherScreenMesh.transform.parent = myScreenMesh.transform.parent;
		otherScreenMesh.transform.localPosition = myScreenMesh.transform.localPosition;
		otherScreenMesh.transform.localRotation = myScreenMesh.transform.localRotation;
		otherScreenMesh.transform.localScale = myScreenMesh.transform.localScale;
		otherScreenMesh.renderer.material = new Material(otherScreenMesh.renderer.material);
		
		visibilityMarker.renderer.material = new Material(visibilityMarker.renderer.material);
		
		if(takingDamageIndicator != null)
			takingDamageIndicatorEmitters = takingDamageIndicator.GetComponentsInChildren<ParticleEmitter>();
		
		myScreenMesh.layer = MyScreenLayer;
		visibilityMarker.layer = MyScreenLayer;
		laserCooldownVisual.layer = MyScreenLayer;
		if(this.laserTargetLineOnlyVisibleByMe)
			targetLine.gameObject.layer = MyScreenLayer;
		otherScreenMesh.layer = OtherScreenLayer;
		
		// These setters run after the clone and material copies exist because they call the alpha
		// updates; currentHealth starts at 0, so setting 1 is a change and applies the first
		// alphas.
		StunTime = 0;
		CurrentHealth = 1;
		OtherScreenTargetAlpha = 0;
		OtherScreenAlphaPercent = 0;
		currentLaserCooldown = 0;
		ScoreText.renderer.material = new Material(ScoreText.renderer.material);
		ScoreText.renderer.material.color = Color;
		RefreshScoreDisplay();
		
		laserLine.SetColors(this.Color, this.Color);
		
		targetLine.enabled = false;
		laserLine.enabled = false;
		LaserCooldownVisualScaleX = 0;
		
		gameManager = GameManager.Instance;
	}

	// Update is called once per frame
	void Update()
	{
		//Manage laserLine
		if(laserLineVisibilityCountdown > 0)
		{
			laserLineVisibilityCountdown -= Time.deltaTime;

			// Fraction of the visible time left: with laserLineVisibilityTime 1 and 0.25 seconds
			// left, the eased value of 0.25 scales the start width.
			float percent = (laserLineVisibilityCountdown / this.laserLineVisibilityTime);

			if(percent <= 0)
				laserLine.enabled = false;
			else
			{
				float width = 
					Ease.ChangeFloat(laserLineVisibilityEasing,
						percent, 0f,1f,1f) 
						* laserLineStartSize;
				
				laserLine.SetWidth(width, width);
			}
		}
				
		//Manage Alpha value
		targetLine.enabled = false;
		
		if(this.OtherScreenTargetAlpha < this.OtherScreenAlphaPercent)
			this.OtherScreenAlphaPercent = Mathf.MoveTowards(
				this.OtherScreenAlphaPercent, 
				this.OtherScreenTargetAlpha, 
				this.fadingSpeedToInvisible * Time.deltaTime);
		else if(this.OtherScreenTargetAlpha > this.OtherScreenAlphaPercent)
			this.OtherScreenAlphaPercent = Mathf.MoveTowards(
				this.OtherScreenAlphaPercent, 
				this.OtherScreenTargetAlpha, 
				this.fadingSpeedToVisible * Time.deltaTime);
		
		
		// After the round ends, only the laser and visibility fades keep running.
		if(gameManager.GameOver)
			return;
			
		if(invincibleTime > 0)
		{
			this.invincibleTime -= Time.deltaTime;
			if(invincibleTime <= 0)
				UpdateHiddenStatus();
		}
		
		// Keeps falling below zero; DamagedByBullet stuns only once it is at or under zero.
		this.immuneAgainstStunTime -= Time.deltaTime;
		
		// Input names are built from the number, for example Player1H, Player1V2 and
		// Player1Trigger, and must exist in the input settings.
		string playerString = "Player" + playerNumber;
		string actionString = playerString + "Action1";
		string triggerString = playerString + "Trigger";
		
		float movementXAxis = Input.GetAxisRaw(playerString + "H");
		float movementYAxis = Input.GetAxisRaw(playerString + "V");
		
		Vector2 targetDirection = new Vector2(
			Input.GetAxisRaw(playerString + "H2"),
			Input.GetAxisRaw(playerString + "V2"));
		
		if(Input.GetButtonDown(actionString))
			this.StealthMode = !this.StealthMode;
		
		float currentWalkingSpeed = 
			this.stealthMode ? this.stealthModeSpeed : this.normalWalkingSpeed;
		
		bool directionPastDeadZone = targetDirection.magnitude > this.setDirectionDeathZone;
		if(directionPastDeadZone && !this.LaserVisible) //Calculate targetline
		{
			targetDirection = targetDirection.normalized;
			
			targetLine.SetPosition(1, targetDirection * Screen.width);
			targetLine.enabled = true;
			
			// Alpha grows as the cooldown runs out: laserCooldown 2 with 0.5 left gives 1 - 0.25 =
			// 0.75 before easing.
			Color col = new Color(255, 255, 255,
				Ease.ChangeFloat(this.laserTargetLineEaseType,
					1 - Mathf.Clamp01(this.currentLaserCooldown / this.laserCooldown),
					0f,1f,1f));
			
			targetLine.SetColors(col, col);
		}
		currentLaserCooldown -= Time.deltaTime;
		
		// The bar's length is the remaining cooldown in seconds times
		// laserCooldownVisualLengthPerSecond, and zero once the laser is ready.
		this.LaserCooldownVisualScaleX = Mathf.Max(currentLaserCooldown, 0) * this.laserCooldownVisualLengthPerSecond;
		
		// While stunned, the player can neither move nor fire; the stun time runs down instead.
		if(this.StunTime <= 0)
		{
			rigidbody.AddRelativeForce(new Vector3(movementXAxis, movementYAxis, 0) * currentWalkingSpeed);
			if(directionPastDeadZone && Input.GetButtonDown(triggerString) && currentLaserCooldown <= 0)
			{
				ShootLaser(targetDirection);
			}
		}
		else
		{
			StunTime -= Time.deltaTime;
		}
		// A movable laser is drawn in local space and follows the player, so its hits are
		// rechecked every frame while it is visible.
		if(this.laserCanMove && this.LaserVisible)
		{
			CheckLaserHits(this.currentLaserTargetDirection);
		}
		
		if(TakingDamageFromSunlight)
		{
			CurrentHealth -= Time.deltaTime * this.sunlightDamagePerSecond;
		}
	}
	
	public bool LaserVisible { get { return this.laserLineVisibilityCountdown > 0; } }
	
	void ShootLaser(Vector2 targetDirection)
	{
		if(this.currentLaserCooldown > 0)
			return;
		
		this.currentLaserCooldown = this.laserCooldown;
		
		this.laserLine.enabled = true;
		laserLine.SetWidth(this.laserLineStartSize, this.laserLineStartSize);
		if(this.laserCanMove)
		{
			laserLine.useWorldSpace = false;
			laserLine.SetPosition(0, Vector3.zero);
			laserLine.SetPosition(1, targetDirection * Screen.width);
			
		}
		else
		{
			laserLine.useWorldSpace = true;
			laserLine.SetPosition(0, transform.position);
			laserLine.SetPosition(1, transform.position + (Vector3)targetDirection * Screen.width);
			
		}
		laserLineVisibilityCountdown = laserLineVisibilityTime;
		
		// Firing reveals the shooter for laserVisibleTime; the coroutine undoes the increment.
		if(this.laserVisibleTime > 0)
		{
			 VisibilityStack ++;
			StartCoroutine(CountDownVisibilityStack(
				this.laserVisibleTime));
		}
		
		if(this.sfxShoot != null)
			AudioSource.PlayClipAtPoint(this.sfxShoot, Camera.main.transform.position, 0.2f);
		
		this.currentLaserTargetDirection = targetDirection;
		this.enemyAlreadyHit = false;
		
		if(!this.laserCanMove)
			CheckLaserHits(targetDirection);
	}
	Vector2 currentLaserTargetDirection;
	/// <summary>
	/// Casts from the player along the aim and hurts each other Player on the ray, giving the
	/// shooter one point each; the flag set afterwards stops later checks for the same shot.
	/// </summary>
	void CheckLaserHits(Vector2 targetDirection)
	{
		if(this.enemyAlreadyHit)
			return;
			
		RaycastHit[] hits = Physics.RaycastAll(transform.position, targetDirection);
		
		foreach(RaycastHit hit in hits)
		{	
			Player player = hit.transform.GetComponent<Player>();
			if(player == null || player == this)
				continue;
			
			player.DamagedByLaser(
				hit.point,
				targetDirection,
				targetDirection * this.laserKnockback,
				0);
			
			this.Score ++;
			
			
			gameManager.CreateActionText("+1", hit.point, this.Color);

			this.enemyAlreadyHit = true;
		}
	}
	
	/// <summary>
	/// GetComponentsInChildren includes this transform, so the root and every descendant get the
	/// layer.
	/// </summary>
	public void SetLayer(int layer)
	{
		gameObject.layer = layer;
		foreach(Transform tr in this.GetComponentsInChildren<Transform>())
		{
			tr.gameObject.layer = layer;
		}
	}
	
	public int HidingPlaceValue 
	{
		get
		{
			return hidingPlaceValue;
		}
		set
		{
			hidingPlaceValue = value; 
			UpdateHiddenStatus();
		}
	}
	
	public int VisibilityStack
	{
		get
		{
			return visibilityStack;
		}
		set
		{
			visibilityStack = value;
			UpdateHiddenStatus();
		}
	}
	
	public bool StealthMode 
	{
		get
		{
			return stealthMode;
		}
		set
		{
			stealthMode = value;
			UpdateHiddenStatus();
		}
	}
	
	/// <summary>
	/// Emitters and the hit audio are switched only when the new state differs from the first
	/// emitter's.
	/// </summary>
	void UpdateHiddenStatus()
	{	
		this.OtherScreenTargetAlpha = Hidden ? 0 : 1;
		
		if(this.takingDamageIndicator != null)
		{	
			bool takingDamage = TakingDamageFromSunlight;
			
			if(this.takingDamageIndicatorEmitters[0].emit != takingDamage)
			{
				this.audioSourceHit.mute = !takingDamage;
				
				foreach(ParticleEmitter emitter in this.takingDamageIndicator.GetComponentsInChildren<ParticleEmitter>())
				{
					if(takingDamage)
						emitter.emit = true;
					else
						emitter.emit = false;
				}
			}
		}
	}
	
	protected bool Hidden 
	{
		get
		{								   //I'm not visible by the other player/
			// Being hidden needs cover, from a hiding place or stealth, and no pending reason to
			// be seen.
			return (hidingPlaceValue > 0 || StealthMode) && VisibilityStack == 0;
		}
	}
	
	protected float OtherScreenAlphaPercent
	{
		get
		{
			return this.otherScreenAlphaPercent;
		}
		set
		{
			this.otherScreenAlphaPercent = value;
			UpdateOtherAlphaValues();
		}	
	}
	
	public float CurrentHealth
	{
		get
		{
			return currentHealth;	
		}
		set
		{
			// Clamping to 0..1 and returning on an unchanged value makes the death branch run
			// once: later damage at 0 leaves the value unchanged.
			value = Mathf.Clamp01(value);
			
			if(currentHealth == value)
				return;
			
			currentHealth = value;
			UpdateMyAlphaValues();
			UpdateOtherAlphaValues();
			
			if(currentHealth == 0) //Dead :(
			{
				if(this.sfxDies != null)
					AudioSource.PlayClipAtPoint(this.sfxDies, Camera.main.transform.position);
				
				GameManager.Instance.PlayerKilled(this);
			}
		}
	}
	
	void UpdateMyAlphaValues()
	{
		// Health maps linearly onto minAlpha..1: minAlpha 0.1 at health 0.5 gives 0.55.
		float alpha = 
			minAlpha + (1f - minAlpha) 
			* this.CurrentHealth;
		
		Color col = this.myScreenMesh.renderer.material.color;
		col.a = alpha;
		this.myScreenMesh.renderer.material.color = col;
	}
	
	void UpdateOtherAlphaValues()
	{
		// The opponent sees this player's own alpha scaled by the fade: 0.55 at half fade gives
		// 0.275.
		float alpha = 
			this.myScreenMesh.renderer.material.color.a
			* this.otherScreenAlphaPercent;
		
		Color col = this.otherScreenMesh.renderer.material.color;
		col.a = alpha; 
		this.otherScreenMesh.renderer.material.color = col;
		
		col = this.visibilityMarker.renderer.material.color;
		col.a = alpha; 
		this.visibilityMarker.renderer.material.color = col;
	}
	
	protected bool TakingDamageFromSunlight 
	{
		get
		{
			// Stealth alone gives no protection; only a hiding place or remaining invincibility
			// does.
			return 	HidingPlaceValue == 0 
				&& invincibleTime <= 0
				&& this.sunlightDamagePerSecond > 0f;
		}
	}
	
	void OnCollisionEnter(Collision other)
	{
		if(MakesMeVisible(other))
		{
			VisibilityStack ++;
		}
	}
	
	/// <summary>
	/// Visibility from a collision outlasts the contact by secondsVisibleAfterCollision.
	/// </summary>
	void OnCollisionExit(Collision other)
	{
		if(MakesMeVisible(other))
		{
			StartCoroutine(
				CountDownVisibilityStack(secondsVisibleAfterCollision));
		}
	}
	
	IEnumerator CountDownVisibilityStack(float seconds)
	{
		// A zero delay still decrements, which keeps each increment paired.
		if(seconds <= 0)
		{
			VisibilityStack --;
			yield break;
		}
		yield return new WaitForSeconds(seconds);
		
		VisibilityStack --;
	}
	
	bool MakesMeVisible(Collision other)
	{
		Transform tr = other.transform;
		
		return tr.GetComponent<Player>() != null;
	}
	
	public void DamagedByBullet(Vector2 knockback, float stun)
	{
		rigidbody.AddForce(knockback);
		
		// Stun applies only once the immunity has run out; the new immunity is the stun plus the
		// leftover, so stun 1 with -0.3 left gives 0.7.
		if(this.immuneAgainstStunTime <= 0
			&& stun > 0)
		{
			this.StunTime = stun;
			this.immuneAgainstStunTime = stun + this.immuneAgainstStunTime;
		
			GameManager.Instance.CreateActionText("Stunned!", this);
		}
	}
	
	public void DamagedByLaser(Vector3 hitPosition, 
		Vector2 targetDirection,
		Vector2 knockback, float stun)
	{
		// The hit player's own laser is put on laserHitEnemyCooldown, and the player is revealed
		// for laserHitEnemyVisibleTime.
		currentLaserCooldown = this.laserHitEnemyCooldown;
		
		VisibilityStack ++;
		StartCoroutine(CountDownVisibilityStack(
			this.laserHitEnemyVisibleTime));
		
		DamagedByBullet(knockback, stun);
		
		
		// Score never drops below zero, so the -1 text and sound come only when there is a point
		// to lose.
		if(this.Score > 0)
		{
			Score --;
			
			gameManager.CreateActionText("-1", transform.position, this.Color);
			if(this.sfxLostScore != null)
				AudioSource.PlayClipAtPoint(this.sfxLostScore, Camera.main.transform.position, 1);
		}
		
		if(this.particleSystemHitPrefab != null)
		{
			GameObject obj = 
				Instantiate(this.particleSystemHitPrefab, 
					hitPosition + Vector3.back * 2, 
					Quaternion.identity) 
				as GameObject;
			
			// Parenting makes the hit effect follow the player.
			obj.transform.parent = transform;
		}
		
		if(this.sfxHit != null)
			AudioSource.PlayClipAtPoint(this.sfxHit, Camera.main.transform.position, 0.5f);
	}
	
	protected float StunTime { get; set; }
	
	public int Score 
	{
		get
		{
			return score;
		}
		set
		{
			// Negative values become zero; an unchanged value returns before the display update
			// and the GameManager call, which may end the round.
			if(value < 0)
				value = 0;
			
			if(score == value)
				return;
			else
				score = value;
			
			RefreshScoreDisplay();
			GameManager.Instance.PlayerScoreChanged(this);
		}
	}
	
	void RefreshScoreDisplay()
	{
		this.ScoreText.text = score + "";
	}
	
	public float LaserCooldownVisualScaleX
	{
		get
		{
			return this.laserCooldownVisual.transform.localScale.x;
		}
		set
		{
			if(LaserCooldownVisualScaleX == value)
				return;
			
			Vector3 scale = laserCooldownVisual.transform.localScale;
			scale.x = value;
			laserCooldownVisual.transform.localScale = scale;
		}
	}
	
	public bool CanCollectPowerUp
	{
		get
		{
			// Collecting is allowed while the laser is ready, or at any time if
			// canCollectPowerUpWhileOnCooldown is set.
			return canCollectPowerUpWhileOnCooldown || this.currentLaserCooldown <= 0;
		}
	}
}
