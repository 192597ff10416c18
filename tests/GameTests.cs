/*
 * Each test drives the engine through Program.Play, one input line per frame of 0.05 s, then
 * checks the printed screen and the scripts' fields. The constructor points the console at one
 * StringWriter, so the "sound" lines that AudioSource prints land beside the screen, and it calls
 * Register again to get fresh prefabs. Type clears that writer first, so it returns only what its
 * own lines printed. Round boots the Game level, runs one frame so every script has had Start,
 * then puts the players at known spots. The engine is static and shared by all tests, so the
 * assembly turns off parallel test runs.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Plays the scenes that the example builds, with input lines as a player types them.</summary>
public class GameTests
{
	readonly StringWriter screen = new StringWriter();
	GameManager game;

	public GameTests()
	{
		System.Console.SetOut(screen);
		Program.Register();
	}

	string Type(params string[] lines)
	{
		screen.GetStringBuilder().Clear();
		foreach(string line in lines)
			Program.Play(line, screen);
		return screen.ToString();
	}

	// The players start in shelters far apart, and power-ups spawn near the middle, away from them.
	void Round()
	{
		Engine.Boot("Game");
		Type("");
		game = GameManager.Instance;
		Place(P(1), -6, 2);
		Place(P(2), 6, -2);
		game.powerUpMaxDistance.position = new Vector3(0.5f, 0.5f);
	}

	Player P(int number) { return game.Players[number - 1]; }

	static void Place(Player player, float x, float y)
	{
		player.transform.position = new Vector3(x, y);
		player.rigidbody.velocity = Vector3.zero;
	}

	/// <summary>
	/// Only objects active in the scene are counted, as in Show.
	/// </summary>
	static T[] All<T>() { return Object.FindSceneObjectsOfType(typeof(T)).Cast<T>().ToArray(); }

	[Fact]
	public void TitleFillsInTheRoundAndHidesTheCursor()
	{
		// Set to true first, so the assertion shows that the title itself hides the cursor.
		Screen.showCursor = true;
		Engine.Boot("Title");
		Assert.Contains("a round lasts 60 s and 5 points win", Type(""));
		Assert.False(Screen.showCursor);
	}

	[Fact]
	public void TitleStartsTheGame()
	{
		foreach(string key in new[] { "joystick button 7", "Player1Action1", "Player2Action1", "space" })
		{
			Engine.Boot("Title");
			// The first frame shows the title, the key frame asks for the Game level, and the last
			// frame loads it, since a level asked for in one frame loads at the start of the next.
			Assert.Contains("== Game ==", Type("", key, ""));
		}
	}

	[Fact]
	public void TitleQuits()
	{
		foreach(string key in new[] { "escape", "joystick button 6" })
		{
			Engine.Boot("Title");
			// The quitting frame prints "== quit ==" in place of a level header.
			Assert.Contains("== quit ==", Type(key));
		}
	}

	[Fact]
	public void MusicSettingSurvivesLevelLoads()
	{
		Engine.Boot("Title");
		// M mutes the camera's music; the key must be up in one frame and down in the next to
		// count again.
		Assert.Contains("music off", Type("m"));
		// Action1 starts the game, the third frame loads it, and the setting carries over to the
		// new level's camera.
		Assert.EndsWith("music off\n", Type("", "Player1Action1", ""));
		// After the load only one PersistentConfiguration is left in the scene, though Common
		// makes one in each level.
		Assert.Single(All<PersistentConfiguration>());
		Assert.EndsWith("music on\n", Type("m"));
	}

	[Fact]
	public void RoundSetsUpTwoPlayers()
	{
		Engine.Boot("Game");
		string shown = Type("");
		game = GameManager.Instance;
		Assert.Equal(0.5f, game.level.localScale.x);
		Assert.NotEqual(P(1).transform.position, P(2).transform.position);
		for(int i = 0; i < 2; i++)
		{
			Assert.Equal(game.playerColors[i], game.Players[i].Color);
			Assert.Same(game.playerMaterial[i], game.Players[i].myScreenMesh.renderer.material);
			Assert.Same(game.playerScoreText[i], game.Players[i].ScoreText);
			Assert.Equal(8 + 2 * i, game.Players[i].MyScreenLayer);
			Assert.Contains("Player " + (i + 1) + " at", shown);
		}
		Assert.Contains("Timer: 60", shown);
	}

	[Fact]
	public void TimerCountsDownAndTheLeaderWins()
	{
		Round();
		// Twenty frames of 0.05 s take one second off the 60.
		Assert.Contains("Timer: 59", Type("20*"));
		// Less than one frame's 0.05 s, so the next frame runs the time out.
		game.timeLeft = 0.01f;
		P(1).Score = 1;
		string shown = Type("");
		Assert.Contains("Timer: Time's up!", shown);
		Assert.Contains("Won: Player 1 won!", shown);
	}

	[Fact]
	public void TieAtTimesUpGoesOnUntilOneLeads()
	{
		Round();
		game.timeLeft = 0.01f;
		// Five frames past time's up with the scores tied at 0 do not end the game.
		Assert.Contains("Timer: Time's up!", Type("5*"));
		Assert.False(game.GameOver);
		P(2).Score = 1;
		Assert.Contains("Won: Player 2 won!", Type(""));
	}

	[Fact]
	public void WinScoreEndsTheRound()
	{
		Round();
		P(1).Score = 4;
		Assert.False(game.GameOver);
		// Reaching WinScore ends the round within one frame and shows the restart line, with the
		// win text in the winner's colour.
		P(1).Score = 5;
		string shown = Type("");
		Assert.Contains("Won: Player 1 won!", shown);
		Assert.Contains("Restart: ", shown);
		Assert.Equal(P(1).Color, game.wonText.renderer.material.color);
	}

	[Fact]
	public void PlayerInTheSunDiesAndTheOtherWins()
	{
		Round();
		// At (0, -3) player 2 is more than 2 units from every shelter, so it stands in the sun;
		// 120 frames last 6 s.
		Place(P(2), 0, -3);
		string shown = Type("120*");
		Assert.Contains("sound Dies", shown);
		Assert.Contains("Won: Player 1 won!", shown);
		// The dead player's object is gone, leaving one Player.
		Assert.Single(All<Player>());
	}

	[Fact]
	public void RestartAfterTheRoundAndLeaveAnyTime()
	{
		Round();
		// Return during a round still in play keeps the same manager.
		Type("return", "");
		Assert.Same(game, GameManager.Instance);
		foreach(string key in new[] { "return", "joystick button 7", "mouse 0" })
		{
			Round();
			P(1).Score = 5;
			// After a win, each restart key asks for the level and the next frame loads it with a
			// new manager.
			Type(key, "");
			Assert.NotSame(game, GameManager.Instance);
			Assert.False(GameManager.Instance.GameOver);
		}
		foreach(string key in new[] { "escape", "joystick button 6" })
		{
			Round();
			Assert.Contains("== Title ==", Type(key, ""));
		}
	}

	[Fact]
	public void PowerUpSpawnsEveryPeriodInsideTheMarkersBox()
	{
		Round();
		// 90 frames are 4.5 s, under the 5 s powerUpCountdown; 20 more reach 5.5 s, when one
		// power-up is out.
		Type("90*");
		Assert.Empty(All<PowerUp>());
		Type("20*");
		Vector3 position = Assert.Single(All<PowerUp>()).transform.position;
		Assert.InRange(position.x, -0.5f, 0.5f);
		Assert.InRange(position.y, -0.5f, 0.5f);
	}

	[Fact]
	public void ActionTextFadesAndVanishes()
	{
		Round();
		game.CreateActionText("+1", P(1));
		VanishingText text = Assert.Single(All<VanishingText>());
		Assert.Equal(new Vector3(-6, 2, -4), text.transform.position);
		Assert.Equal(P(1).Color, text.renderer.material.color);
		// After 25 frames, 1.25 s, the text is still shown but partly faded; 10 more frames remove
		// it.
		Assert.Contains("VanishingText: +1", Type("25*"));
		Assert.InRange(text.renderer.material.color.a, 0.01f, 0.99f);
		Type("10*");
		Assert.Empty(All<VanishingText>());
	}

	[Fact]
	public void PlayerMovesWithItsAxes()
	{
		Round();
		// Player 1 starts at (-6, 2); ten frames of H=1 and V=-1 move it right and down, while
		// player 2, given no input, stays at x 6.
		Type("10*Player1H=1,Player1V=-1");
		Assert.True(P(1).transform.position.x > -5.5f);
		Assert.True(P(1).transform.position.y < 1.5f);
		Assert.Equal(6, P(2).transform.position.x);
	}

	[Fact]
	public void TargetLineShowsPastTheDeadZoneEasedByTheCooldown()
	{
		Round();
		// An H2 of 0.5 stays inside the dead zone and 1 lies outside it.
		Type("Player1H2=0.5");
		Assert.False(P(1).targetLine.enabled);
		Type("Player1H2=1");
		Assert.True(P(1).targetLine.enabled);
		Assert.Equal(1, P(1).targetLine.startColor.a);
		Type("Player1H2=1,Player1Trigger", "21*Player1H2=1");
		// Half the cooldown left, eased in: 0.5 squared.
		Assert.Equal(0.25f, P(1).targetLine.startColor.a, 0.01f);
	}

	[Fact]
	public void LaserHitScoresKnocksBackAndReveals()
	{
		Round();
		// Player 2 at (0, 2) lies on the ray from player 1 at (-6, 2) along +x, so the shot hits
		// it.
		Place(P(2), 0, 2);
		// One point lets the hit take a point away, shown as -1.
		P(2).Score = 1;
		Type("5*");
		string shown = Type("Player1H2=1,Player1Trigger");
		Assert.Contains("sound Shoot", shown);
		Assert.Contains("sound Hit", shown);
		Assert.Equal(1, P(1).Score);
		Assert.Equal(0, P(2).Score);
		Assert.Contains("VanishingText: +1", shown);
		Assert.Contains("VanishingText: -1", shown);
		Assert.True(P(2).rigidbody.velocity.x > 0);
		Assert.Equal(1, P(1).OtherScreenTargetAlpha);
		Assert.Equal(1, P(2).OtherScreenTargetAlpha);
		Assert.True(P(1).laserLine.enabled);
		Assert.Single(All<ParticleSystemOneShot>());
		Type("5*");
		// The 2 s cooldown drawn at 1 unit a second, less the 0.25 s of five frames, gives 1.75.
		Assert.Equal(1.75f, P(1).LaserCooldownVisualScaleX, 0.01f);
		// Half the visible time left, eased out: 0.75 of the start width.
		Assert.Equal(0.225f, P(1).laserLine.startWidth, 0.001f);
		// Fifteen frames, 0.75 s, after the shot outlast the 0.5 s line time and the hit effect's
		// 0.5 s.
		Type("10*");
		Assert.False(P(1).laserLine.enabled);
		Assert.Empty(All<ParticleSystemOneShot>());
	}

	[Fact]
	public void HitOnAPlayerWithoutPointsTakesNone()
	{
		Round();
		Place(P(2), 0, 2);
		string shown = Type("5*", "Player1H2=1,Player1Trigger");
		Assert.Equal(0, P(2).Score);
		Assert.DoesNotContain("sound LostScore", shown);
	}

	[Fact]
	public void MovingLaserScoresOncePerShot()
	{
		Round();
		P(1).laserCanMove = true;
		// At (0, 5) player 2 is 3 units off the ray, beyond its 0.5 radius, so the shot misses;
		// moved onto the line during the next five frames, it gives exactly one point.
		Place(P(2), 0, 5);
		Type("5*", "Player1H2=1,Player1Trigger");
		Assert.Equal(0, P(1).Score);
		Place(P(2), 0, 2);
		Type("5*");
		Assert.Equal(1, P(1).Score);
	}

	[Fact]
	public void HiddenPlayerFadesOutUntilTouched()
	{
		Round();
		string shown = Type("10*");
		// Ten frames in a shelter fade player 1 fully out on the other screen.
		Assert.Contains("Player 1 at (-6.0, 2.0) health 1.00 score 0 seen 0.00", shown);
		Assert.Equal(0, Program.Seen(P(2)));
		// At (-5.5, 2) player 2 is 0.5 from player 1, under the 1 at which their spheres touch, so
		// both are revealed.
		Place(P(2), -5.5f, 2);
		Type("5*");
		Assert.Equal(1, Program.Seen(P(1)));
		Assert.Equal(1, Program.Seen(P(2)));
		Place(P(2), 6, -2);
		Type("5*");
		// Five frames after parting player 1 is still shown; ten more end it.
		Assert.Equal(1, P(1).OtherScreenTargetAlpha);
		Type("10*");
		Assert.Equal(0, P(1).OtherScreenTargetAlpha);
	}

	[Fact]
	public void FadesRunAtTheirOwnSpeeds()
	{
		Round();
		Type("10*");
		P(1).VisibilityStack++;
		Type("2*");
		// From 0, two frames (0.1 s) reach 0.4, a fade-in of 4 per second; later, 1 drops to 0.8
		// in the same time, a fade-out of 2 per second.
		Assert.Equal(0.4f, Program.Seen(P(1)).Value, 0.01f);
		Type("5*");
		P(1).VisibilityStack--;
		Type("2*");
		Assert.Equal(0.8f, Program.Seen(P(1)).Value, 0.01f);
	}

	[Fact]
	public void OverlappingSheltersCoverUntilTheLastIsLeft()
	{
		Round();
		// The shelter at (0, 3) moves next to the one at (-6, 2), so the two overlap.
		All<HidingPlace>().First(place => place.transform.position.x == 0).transform.position = new Vector3(-4.5f, 2);
		// At x -5.25 player 1 is 0.75 from both shelter centres, under 2, so it is in both at
		// once.
		Place(P(1), -5.25f, 2);
		Type("");
		Assert.Equal(2, P(1).HidingPlaceValue);
		// At x -7 it is 1 from the shelter at -6 and 2.5 from the one at -4.5, so one shelter
		// still covers it and no health is lost.
		Place(P(1), -7, 2);
		Type("20*");
		Assert.Equal(1, P(1).HidingPlaceValue);
		Assert.Equal(1, P(1).CurrentHealth);
	}

	[Fact]
	public void SunlightDrainsHealthOutsideShelters()
	{
		Round();
		Place(P(1), 0, -3);
		// Five frames in the sun leave health at 1; by fifteen it drops, and the damage particles
		// and hit sound turn on.
		Type("5*");
		Assert.Equal(1, P(1).CurrentHealth);
		Type("10*");
		Assert.True(P(1).CurrentHealth < 1);
		Assert.True(P(1).takingDamageIndicatorEmitters[0].emit);
		Assert.False(P(1).audioSourceHit.mute);
		// The screen mesh alpha follows health: 0.1 at none, 1 at full.
		Assert.Equal(0.1f + 0.9f * P(1).CurrentHealth, P(1).myScreenMesh.renderer.material.color.a, 0.001f);
		// Back in a shelter, the damage effects stop at once and health holds.
		Place(P(1), -6, 2);
		Type("");
		float health = P(1).CurrentHealth;
		Assert.False(P(1).takingDamageIndicatorEmitters[0].emit);
		Assert.True(P(1).audioSourceHit.mute);
		Type("5*");
		Assert.Equal(health, P(1).CurrentHealth);
	}

	[Fact]
	public void PowerUpGivesWhatItHolds()
	{
		Round();
		P(1).CurrentHealth = 0.5f;
		// The Health power-up now also carries knockback and fire-rate gains.
		game.powerups[0].knockbackAdd = 10;
		game.powerups[0].fireRateAdd = 0.5f;
		foreach(PowerUp powerUp in game.powerups)
			Object.Instantiate(powerUp, P(1).transform.position, Quaternion.identity);
		string shown = Type("");
		Assert.Equal(1, P(1).CurrentHealth);
		Assert.Equal(25, P(1).normalWalkingSpeed);
		// laserKnockback goes from 100 to 110 and laserCooldown from 2 to 1.
		Assert.Equal(110, P(1).laserKnockback);
		Assert.Equal(1, P(1).laserCooldown);
		Assert.Equal(1, P(1).Score);
		Assert.Contains("VanishingText: Health", shown);
		Assert.Contains("sound PowerUp", shown);
		Assert.Empty(All<PowerUp>());
	}

	[Fact]
	public void PowerUpWaitsForTheCooldownUnlessSetOtherwise()
	{
		Round();
		// Firing starts the 2 s cooldown of 40 frames; five frames later the power-up is still
		// there, and after 45 it has been taken.
		Type("Player1H2=1,Player1Trigger");
		Object.Instantiate(game.powerups[0], P(1).transform.position, Quaternion.identity);
		Type("5*");
		Assert.Single(All<PowerUp>());
		Type("40*");
		Assert.Empty(All<PowerUp>());
		Type("Player1H2=1,Player1Trigger");
		// With this set, the power-up is taken during the cooldown.
		P(1).canCollectPowerUpWhileOnCooldown = true;
		Object.Instantiate(game.powerups[0], P(1).transform.position, Quaternion.identity);
		Type("");
		Assert.Empty(All<PowerUp>());
	}

	[Fact]
	public void StealthHidesInTheOpenAndSlows()
	{
		Round();
		Place(P(1), 0, -3);
		// Action1 in the sun turns stealth on; ten frames later player 1 is unseen.
		Type("Player1Action1", "10*");
		Assert.Equal(0, Program.Seen(P(1)));
		Type("10*Player1H=1");
		float stealthy = P(1).transform.position.x;
		Place(P(1), 0, -3);
		// After a second Action1 the same run leaves player 1 seen and farther right, and the
		// stealthy run covers under 0.6 of that distance.
		Type("Player1Action1", "10*Player1H=1");
		Assert.True(Program.Seen(P(1)) > 0);
		Assert.True(stealthy < 0.6f * P(1).transform.position.x);
	}

	[Fact]
	public void ProjectileKnocksBackAndStuns()
	{
		Round();
		Place(P(2), 0, 2);
		Type("10*");
		// Fired from (-3, 2) along +x toward player 2 at (0, 2).
		var projectile = (Projectile)Object.Instantiate(P(1).projectilePrefab, new Vector3(-3, 2), Quaternion.identity);
		projectile.direction = new Vector2(1, 0);
		Assert.Contains("VanishingText: Stunned!", Type("10*"));
		Assert.Empty(All<Projectile>());
		float x = P(2).transform.position.x;
		Assert.True(x > 0);
		// While stunned, player 2's move and fire input does nothing.
		Type("5*Player2H=-1,Player2H2=-1,Player2Trigger");
		Assert.True(P(2).transform.position.x >= x);
		Assert.False(P(2).laserLine.enabled);
		// After 20 more frames the stun has passed and player 2 moves again.
		Type("20*");
		x = P(2).transform.position.x;
		Type("5*Player2H=-1");
		Assert.True(P(2).transform.position.x < x);
	}

	[Fact]
	public void SetLayerPutsThePlayerAndItsChildrenOnOneLayer()
	{
		Round();
		P(1).SetLayer(3);
		// Checks the player and each of its direct children.
		Assert.All(P(1).transform.Cast<Transform>().Append(P(1).transform), part => Assert.Equal(3, part.gameObject.layer));
	}

	[Fact]
	public void EaseCurves()
	{
		Assert.Equal(0.5f, Ease.ChangeFloat(EaseType.Linear, 0.5f, 0f, 1f, 1f));
		// t 1 over d 2 is 0.5, and 0.5 squared is 0.25.
		Assert.Equal(0.25f, Ease.ChangeFloat(EaseType.QuadIn, 1f, 0f, 1f, 2f));
		Assert.Equal(0.75f, Ease.ChangeFloat(EaseType.QuadOut, 0.5f, 0f, 1f, 1f));
		// t 0.25 is in the first half: 2 × 0.25² = 0.125.
		Assert.Equal(0.125f, Ease.ChangeFloat(EaseType.QuadInOut, 0.25f, 0f, 1f, 1f));
		// Second half: 2 + 2 × (1 - 2 × 0.25²) = 3.75.
		Assert.Equal(3.75f, Ease.ChangeFloat(EaseType.QuadInOut, 0.75f, 2f, 2f, 1f));
	}
}
