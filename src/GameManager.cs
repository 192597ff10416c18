/*
 * Runs one round between two players. Awake scales the level to the screen's aspect ratio, places
 * each player at a different random HidingPlace and starts the countdown when timeLeft is
 * positive. Each frame it spawns a random power-up on a fixed interval, ticks the timer and, once
 * time is up, ends the round for the leader. Player reports back through PlayerKilled and
 * PlayerScoreChanged, and either can also end the round. Instance is set in Awake.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameManager : MonoBehaviour
{
	public GameObject playerPrefab;
	public Color[] playerColors;
	public Material[] playerMaterial;
	public TextMesh[] playerScoreText;
	public int playerCount = 2;
	public float playerSpawnDistance = 1;
	public float groundMoveSpeed = 1f;
	/// <summary>
	/// A positive value turns the countdown on in Awake; zero or less leaves the timer off, and the
	/// round then ends only by score or death.
	/// </summary>
	public float timeLeft = 60;
	bool timerOn = false;
	public PowerUp[] powerups;
	public Transform powerUpMaxDistance;
	public float powerUpCountdown;
	public TextMesh timer;
	public TextMesh wonText;
	public TextMesh restartText;
	public GameObject vanishingTextPrefab;
	public float vanishingTextZ = -4;
	public float vanishingTextTimeTillVanish = 1;
	public float vanishingTextVanishTime = 0.5f;
	public Transform level;
	public float defaultSingleScreenWidth = 1920;
	public float defaultScreenHeight = 1080;
	/// <summary>
	/// Zero or less disables winning by score.
	/// </summary>
	public int winScore = 5;
	
	public List<Player> Players { get; private set; }
	public bool GameOver;
	public float ScaleFactor { get; private set; }
	
	float nextPowerupCountdown;
	
	public Color lostScoreColor = Color.red;
	public Color gainedScoreColor = Color.white;
	
	public static GameManager Instance { get; private set; }

	void Awake() 
	{
		Instance = this;
		Players = new List<Player>();
		GameOver = false;
		
		nextPowerupCountdown = powerUpCountdown;
		
		// The design aspect ratio is that of two design screens side by side: 3840/1080 ≈ 3.56. A
		// 1920x1080 window gives 1.78, so ScaleFactor is 0.5 and the level is squeezed to half
		// width.
		float designAspectRatio = (defaultSingleScreenWidth * 2) / defaultScreenHeight;
		float screenAspectRatio = (float)Screen.width / Screen.height;
		
		if(designAspectRatio != screenAspectRatio)
		{
			ScaleFactor = screenAspectRatio / designAspectRatio;
			
			Vector3 scale = level.transform.localScale;
			scale.x *= ScaleFactor;
			
			level.transform.localScale = scale;
		}
		
		CreatePlayers();
		if(timeLeft > 0)
		{
			this.timerOn = true;
			timer.gameObject.SetActive(true);
		}
	}

	// Use this for initialization
	void Start () 
	{
		
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(Input.GetKey("escape") || Input.GetKeyDown("joystick button 6"))
		{
			Application.LoadLevel("Title");
			return;
		}
		if(GameOver)
		{
			if(Input.GetKeyDown("joystick button 7") || Input.GetKeyDown("return") || Input.GetMouseButton(0))
			{
				Time.timeScale = 1;
				Application.LoadLevel("Game");
			}
			return;
		}
		
		// Subtracting the frame time and adding the interval back keeps the overshoot: with
		// powerUpCountdown 5 and the countdown at -0.02, the next spawn comes 4.98 seconds later.
		if((nextPowerupCountdown -= Time.deltaTime) <= 0)
		{
			nextPowerupCountdown += powerUpCountdown;
			SpawnPowerUp();
		}
		
		if(timerOn)
		{
			UpdateTimer();
			// A tie at zero does not end the round; the check repeats every frame, so the first
			// frame the scores differ decides it.
			if(timeLeft <= 0 && Players[0].Score != Players[1].Score)
			{
				if(Players[0].Score > Players[1].Score)
					this.SetGameOver(Players[0]);
				else
					this.SetGameOver(Players[1]);
			}
		}
	}

	void SpawnPowerUp()
	{
		PowerUp powerUpPrefab = this.powerups[Random.Range(0, this.powerups.Length)];
		float limitX = this.powerUpMaxDistance.transform.position.x;
		float limitY = this.powerUpMaxDistance.transform.position.y;
		
		var randomPosition = new Vector3(
			Random.Range(-limitX, limitX),
			Random.Range(-limitY, limitY));

		Instantiate(
			powerUpPrefab, 
			randomPosition, 
			powerUpPrefab.transform.rotation);
	}
	
	void UpdateTimer()
	{
		this.timeLeft -= Time.deltaTime;
		// Clamping to exactly 0 lets the equality test below show the end message; otherwise the
		// display rounds up, so 3.2 seconds shows 4.
		if(timeLeft <= 0)
			timeLeft = 0;
		if(timeLeft == 0)
		{
			timer.text = "Time's up!";
		}
		else
			timer.text = Mathf.Ceil(timeLeft).ToString();
	}
	
	void SetGameOver(Player winningPlayer)
	{
		this.GameOver = true;
		this.wonText.text = winningPlayer.name + " won!";
		this.wonText.renderer.material = new Material(this.wonText.renderer.material);
		this.wonText.renderer.material.color = winningPlayer.Color;
		this.wonText.gameObject.SetActive(true);
		this.restartText.gameObject.SetActive(true);
	}
	
	public void CreatePlayers()
	{
		// Each pick is removed from the list so no two players start at the same hiding place; the
		// scene needs at least playerCount of them.
		List<HidingPlace> hidingPlaces = new List<HidingPlace>(FindSceneObjectsOfType(typeof(HidingPlace)) as HidingPlace[]);
		
		for(int i=0; i < this.playerCount; i++)
		{
			HidingPlace hidingPlace = hidingPlaces[Random.Range(0, hidingPlaces.Count)];
			hidingPlaces.Remove(hidingPlace);
			
			var obj = Instantiate(this.playerPrefab) as GameObject;
			obj.transform.parent = this.transform.parent;
			
			var player = obj.GetComponent<Player>();
			player.myScreenMesh.renderer.material = playerMaterial[i];
			// Each player owns two consecutive layers, this one and OtherScreenLayer just above
			// it: with a prefab on layer 8, player 1 uses 8 and 9 and player 2 uses 10 and 11.
			player.MyScreenLayer = obj.layer + i * 2;
			player.Color = playerColors[i];
			player.ScoreText = playerScoreText[i];
			player.playerNumber = i + 1;
			
			player.transform.position = hidingPlace.transform.position;
			
			this.Players.Add(player);
		}
	}
	
	public void PlayerKilled(Player player)
	{	
		if(this.GameOver)
			return;
		
		// The guard above lets this run once per round; after removal, the first remaining player
		// is named the winner.
		this.Players.Remove(player);
		
		GameObject.Destroy(player.gameObject);
		
		this.SetGameOver(this.Players[0]);
		
	}
	
	public void PlayerScoreChanged(Player player)
	{
		if(winScore > 0 && player.Score >= winScore)
			this.SetGameOver(player);
	}
	
	public void CreateActionText(string text, Player player)
	{
		this.CreateActionText(text, player.transform.position, player.Color);
	}
	
	public void CreateActionText(string text, Vector2 position, Color color)
	{
		var obj = Instantiate(this.vanishingTextPrefab) as GameObject;
		
		obj.transform.position =
			new Vector3(position.x, position.y, vanishingTextZ);
		
		var vanishingText = obj.GetComponent<VanishingText>();
		vanishingText.Init(text, color, 
			this.vanishingTextTimeTillVanish,
			this.vanishingTextVanishTime);
	}
}
