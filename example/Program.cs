// The engine's part, for the stand-in in stubs/UnityEngine: builds the "Title" and "Game" scenes and
// their prefabs as the inspector would hold them, runs one frame a line of input and prints the screen.
using System.IO;
using System.Linq;
using UnityEngine;

public static class Program
{
	public const float RoundTime = 60;
	public const int WinScore = 5;
	/// <summary>
	/// Level whose header was last printed; Show compares it with the loaded level so that the
	/// header and the shelter list appear once after each load, not every frame.
	/// </summary>
	static string shownLevel;

	public static void Main()
	{
		Register();
		Engine.Boot("Title");
		// One empty frame before any input gives the title's scripts their Start call and prints
		// the first screen.
		Play("", System.Console.Out);
		// Reading stops at end of input or once a script has called Application.Quit.
		for(string line; !Engine.Quitting && (line = System.Console.ReadLine()) != null;)
			Play(line, System.Console.Out);
	}

	/// <summary>A line is one frame's input; "N*" before it holds it for N frames.</summary>
	public static void Play(string line, TextWriter output)
	{
		// For "20*Player1H=1" star is 2, so 20 frames run with "Player1H=1"; a leading "*" (star
		// 0) keeps the whole line as one frame's input, and a prefix that is not a number, as in
		// "x*a", runs one frame of "a".
		int star = line.IndexOf('*');
		// A count of 0 or below runs no frame, so only the screen is printed.
		int frames = star > 0 && int.TryParse(line.Substring(0, star), out int count) ? count : 1;
		// Stops early once a frame quits, so no frame runs after Application.Quit.
		for(int i = 0; i < frames && !Engine.Quitting; i++)
			Engine.Frame(star > 0 ? line.Substring(star + 1) : line);
		Show(output);
	}

	static void Show(TextWriter output)
	{
		// True on the first Show after a level load; the header and the shelter positions are
		// printed only then.
		bool shelters = shownLevel != Engine.LoadedLevel;
		// On quit the header is "== quit ==" and shownLevel is left unchanged.
		if(Engine.Quitting)
			output.WriteLine("== quit ==");
		else if(shelters)
			output.WriteLine("== " + (shownLevel = Engine.LoadedLevel) + " ==");
		// Only objects active in the hierarchy are found, so a text made inactive, such as Timer,
		// stays off the screen until it is activated.
		foreach(TextMesh text in Object.FindSceneObjectsOfType(typeof(TextMesh)))
			output.WriteLine(text.name + ": " + text.text);
		foreach(HidingPlace place in shelters ? Object.FindSceneObjectsOfType(typeof(HidingPlace)) : new Object[0])
			output.WriteLine(string.Format("shelter at ({0:0.0}, {1:0.0})", place.transform.position.x, place.transform.position.y));
		foreach(PowerUp powerUp in Object.FindSceneObjectsOfType(typeof(PowerUp)))
			output.WriteLine(string.Format("{0} power-up at ({1:0.0}, {2:0.0})", powerUp.title, powerUp.transform.position.x, powerUp.transform.position.y));
		foreach(Player player in Object.FindSceneObjectsOfType(typeof(Player)))
		{
			// A player with no child on the opponent's layer yet is not printed.
			float? seen = Seen(player);
			if(seen == null)
				continue;
			output.WriteLine(string.Format("{0} at ({1:0.0}, {2:0.0}) health {3:0.00} score {4} seen {5:0.00}",
				player.name, player.transform.position.x, player.transform.position.y, player.CurrentHealth, player.Score, seen));
		}
		// Camera.main is the first live Camera, the one Common makes; the mute flag of its
		// AudioSource is printed as the music setting.
		output.WriteLine("music " + (Camera.main.GetComponent<AudioSource>().mute ? "off" : "on"));
	}

	/// <summary>The alpha of the player's copy on the opponent's screen, once the player has started.</summary>
	public static float? Seen(Player player)
	{
		// Enumerating a Transform yields its direct children, so only the player's own child
		// objects are searched.
		Transform copy = player.transform.Cast<Transform>().FirstOrDefault(child => child.gameObject.layer == player.OtherScreenLayer);
		// Null when no child is on that layer; otherwise the alpha of that child's renderer
		// material.
		return copy?.gameObject.renderer.material.color.a;
	}

	/// <summary>
	/// The parent is set before the position, so the position is taken as a world position: the
	/// parent setter keeps the world position and the position setter subtracts the parent's.
	/// </summary>
	static GameObject Make(string name, Transform parent = null, Vector3 position = new Vector3())
	{
		var gameObject = new GameObject(name);
		gameObject.transform.parent = parent;
		gameObject.transform.position = position;
		return gameObject;
	}

	static TextMesh Text(string name, string text, Vector3 position, bool active = true)
	{
		GameObject gameObject = Make(name, null, position);
		// Each text gets a renderer with a new "Font" material, which VanishingText.Init and the
		// tests read and recolour.
		gameObject.AddComponent<Renderer>().material = new Material("Font");
		gameObject.SetActive(active);
		var textMesh = gameObject.AddComponent<TextMesh>();
		textMesh.text = text;
		return textMesh;
	}

	static SphereCollider Collider(GameObject gameObject, float radius, bool isTrigger)
	{
		var collider = gameObject.AddComponent<SphereCollider>();
		collider.radius = radius;
		collider.isTrigger = isTrigger;
		return collider;
	}

	/// <summary>
	/// Both levels start with this: a camera at z -10 carrying the AudioSource that Show reads for
	/// music, and a PersistentConfiguration object.
	/// </summary>
	static void Common()
	{
		GameObject camera = Make("Main Camera", null, new Vector3(0, 0, -10));
		camera.AddComponent<Camera>();
		camera.AddComponent<AudioSource>();
		Make("PersistentConfiguration").AddComponent<PersistentConfiguration>();
	}

	static GameObject Mesh(string name, Transform parent)
	{
		GameObject gameObject = Make(name, parent);
		// Each mesh gets its own material, named after its object.
		gameObject.AddComponent<Renderer>().material = new Material(name);
		return gameObject;
	}

	static AudioClip Clip(string name)
	{
		return new AudioClip { name = name };
	}

	static PowerUp PowerUp(string title, float health, float speed, int score)
	{
		GameObject gameObject = Make(title);
		// A trigger of radius 1, so overlapping it sends trigger messages rather than collisions.
		Collider(gameObject, 1, true);
		var powerUp = gameObject.AddComponent<PowerUp>();
		powerUp.title = title;
		powerUp.healthAdd = health;
		powerUp.speedAdd = speed;
		powerUp.scoreAdd = score;
		return powerUp;
	}

	/// <summary>Makes the prefabs, which are assets, and registers the levels that use them.</summary>
	public static void Register()
	{
		// Objects made here are outside any level build, so Engine.Made does not record them: they
		// never get Awake, Start or Update and serve only as originals for Instantiate. Each call
		// builds new prefabs and replaces both level builders, which gives every test a fresh
		// start.
		GameObject playerObject = Make("Player");
		playerObject.layer = 8;
		// With drag 5 and 0.05 s frames, Physics.Step keeps 1 - 5 × 0.05 = 0.75 of the velocity
		// each frame.
		playerObject.AddComponent<Rigidbody>().drag = 5;
		Collider(playerObject, 0.5f, false);
		var player = playerObject.AddComponent<Player>();
		// The parts are children of the player, so Instantiate copies them along with it and
		// relinks these fields to each clone's own parts.
		Transform parts = playerObject.transform;
		player.myScreenMesh = Mesh("ScreenMesh", parts);
		player.visibilityMarker = Mesh("VisibilityMarker", parts);
		player.laserCooldownVisual = Mesh("LaserCooldown", parts);
		player.targetLine = Make("TargetLine", parts).AddComponent<LineRenderer>();
		player.laserLine = Make("LaserLine", parts).AddComponent<LineRenderer>();
		player.takingDamageIndicator = Make("DamageIndicator", parts);
		player.takingDamageIndicator.AddComponent<ParticleEmitter>();
		player.audioSourceHit = player.takingDamageIndicator.AddComponent<AudioSource>();
		player.sfxDies = Clip("Dies");
		player.sfxPowerUp = Clip("PowerUp");
		player.sfxShoot = Clip("Shoot");
		player.sfxHit = Clip("Hit");
		player.sfxLostScore = Clip("LostScore");
		player.particleSystemHitPrefab = Make("HitEffect");
		// Its born time is set when a copy enters the scene, and IsAlive then holds for 0.5 s,
		// which is ten frames.
		player.particleSystemHitPrefab.AddComponent<ParticleSystem>().duration = 0.5f;
		player.particleSystemHitPrefab.AddComponent<ParticleSystemOneShot>();
		// Times are in seconds; the 2 s cooldown lasts 40 frames of 0.05 s.
		player.laserCooldown = 2;
		player.laserVisibleTime = 1;
		player.laserHitEnemyCooldown = 1;
		player.laserHitEnemyVisibleTime = 1;
		player.laserLineVisibilityTime = 0.5f;
		player.laserLineStartSize = 0.3f;
		player.laserCooldownVisualLengthPerSecond = 1;
		player.laserTargetLineEaseType = EaseType.QuadIn;
		player.laserLineVisibilityEasing = EaseType.QuadOut;
		player.laserKnockback = 100;
		// Projectile prefab with a body and a non-trigger sphere of radius 0.2.
		GameObject shot = Make("Projectile");
		shot.AddComponent<Rigidbody>();
		Collider(shot, 0.2f, false);
		player.projectilePrefab = shot.AddComponent<Projectile>();
		player.projectilePrefab.speed = 200;
		player.projectilePrefab.knockback = 100;
		player.projectilePrefab.stun = 1;
		
		// Each power-up holds one gain: Health adds 0.5 health, Speed adds 5 speed, Score adds one
		// point.
		PowerUp[] powerUps = { PowerUp("Health", 0.5f, 0, 0), PowerUp("Speed", 0, 5, 0), PowerUp("Score", 0, 0, 1) };
		// Made outside a level, so this text is only a prefab for the manager's vanishing texts
		// and is never shown itself.
		TextMesh vanishingText = Text("VanishingText", "", Vector3.zero);
		vanishingText.gameObject.AddComponent<VanishingText>();
		// The title screen's copy of the round settings; it carries no level and no texts.
		var managerPrefab = Make("GameManager").AddComponent<GameManager>();
		managerPrefab.timeLeft = RoundTime;
		managerPrefab.winScore = WinScore;
		
		// Engine.Load calls a builder with its build list open, so every object made inside
		// belongs to the level, enters the scene and gets Awake.
		Engine.Levels["Title"] = () =>
		{
			Common();
			var title = Make("TitleScreen").AddComponent<TitleScreen>();
			title.gameManagerPrefab = managerPrefab;
			// The {0} and {1} are left in place here; the tests expect the shown title to read 60
			// s and 5 points, the values of RoundTime and WinScore.
			title.descriptionText = Text("Description", "Hide and shoot: a round lasts {0} s and {1} points win. Action1 starts, escape quits, M mutes.", Vector3.zero);
		};
		Engine.Levels["Game"] = () =>
		{
			Common();
			GameObject level = Make("Level");
			// Three shelters under Level, each a trigger of radius 1.5; with the player's 0.5
			// sphere, a player touches one when its centre is within 2 units.
			foreach(Vector3 place in new[] { new Vector3(-6, 2), new Vector3(6, -2), new Vector3(0, 3) })
				Collider(Make("HidingPlace", level.transform, place), 1.5f, true).gameObject.AddComponent<HidingPlace>();
			var manager = Make("GameManager", level.transform).AddComponent<GameManager>();
			manager.level = level.transform;
			manager.timeLeft = RoundTime;
			manager.winScore = WinScore;
			manager.powerUpCountdown = 5;
			// Marker whose position bounds where power-ups spawn; the tests move it to (0.5, 0.5)
			// and then find spawns within ±0.5 of the origin.
			manager.powerUpMaxDistance = Make("PowerUpMaxDistance", null, new Vector3(8, 4)).transform;
			// Made inactive, so Show leaves it out until it is activated.
			manager.timer = Text("Timer", "", new Vector3(0, 4.5f), false);
			manager.wonText = Text("Won", "", Vector3.zero, false);
			manager.restartText = Text("Restart", "Press return to play again", new Vector3(0, -1), false);
			// Score texts, colours and materials are indexed by player number minus one.
			manager.playerScoreText = new[] { Text("Score1", "", new Vector3(-8, 4.5f)), Text("Score2", "", new Vector3(8, 4.5f)) };
			manager.playerColors = new[] { new Color(1, 0.3f, 0.2f, 1), new Color(0.2f, 0.5f, 1, 1) };
			manager.playerMaterial = new[] { new Material("Player1"), new Material("Player2") };
			manager.playerPrefab = playerObject;
			manager.powerups = powerUps;
			manager.vanishingTextPrefab = vanishingText.gameObject;
		};
	}
}
