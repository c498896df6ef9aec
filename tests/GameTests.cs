/*
 * Drives the whole game through Play.Build and Play.Run, just as the console host does, then
 * checks the returned status line. For details it reads the controllers' fields and the scene
 * list. Random is seeded before each Build, so flock layout and wave draws repeat from run to run.
 * Each command advances 0.02-second frames, so a wait of S seconds runs S/0.02 frames, and a key
 * or click lasts one frame. All tests share the static engine state, which is why they run one at
 * a time.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests {
	/// <summary>
	/// These read the static instances on each access, so after a rebuild they follow the new
	/// controllers.
	/// </summary>
	static GameController Game => GameController.instance;
	static EntityController Flock => EntityController.instance;
	/// <summary>
	/// Looks for the Animator on the component's own object first, then up its parents. The count
	/// text has none of its own, so it reads the HUD's.
	/// </summary>
	static bool Animated(Component c, string name) => c.GetComponentInParent<Animator>().GetBool(name);
	static bool[] Hud => new[] { Animated(Game.chickenCountText, "FadeIn"), Animated(Game.mortalityBar.transform, "FadeIn") };
	static int Count(string name) => Engine.scene.Count(g => g.name == name);
	/// <summary>
	/// Scene order is Build's creation order, so index 0 is the point at (-4, 0, 7) and index 9 the
	/// one at (7, 0, 4).
	/// </summary>
	static SawBladeSpawn Point(int index) => Engine.scene.Select(g => g.GetComponent<SawBladeSpawn>()).Where(p => p != null).ElementAt(index);
	/// <summary>
	/// Setting minimum and maximum to one value makes every chicken idle for exactly that many
	/// seconds.
	/// </summary>
	static void IdleFor(float seconds) => Flock.agents.ForEach(a => a.GetComponent<Entity>().idleTimeMin = a.GetComponent<Entity>().idleTimeMax = seconds);

	static string Build() {
		Random.InitState(1);
		return Play.Build();
	}

	static void Kill(int count) {
		// Each pass kills whichever chicken is first in the agent list at that moment.
		while (count-- > 0)
			Flock.KillEntity(Flock.agents[0].GetComponent<Entity>());
	}

	[Fact]
	public void AnyKeyStartsPlayFromTheStartScreenAndTheClockRuns() {
		Assert.StartsWith("state=StartScreen chickens=25 time=0.00", Build());
		Assert.All(Flock.agents, a => Assert.True(a.transform.position.magnitude < 3.1f && a.GetComponent<Entity>().isMoving));
		Assert.Contains("state=StartScreen", Play.Run("wait 1"));
		Assert.Contains("state=Playing chickens=25 time=0.00 bar=0.00 start=hidden", Play.Run("key R"));
		Assert.Equal(new[] { true, true, true }, Hud.Append(Animated(Game.timeText, "FadeIn")));
		Assert.Contains("time=1.00", Play.Run("wait 1"));
		// A key command also advances one frame, so the clock goes from 1.00 to 1.02.
		Assert.Contains("time=1.02", Play.Run("key R"));
	}

	[Fact]
	public void HerdingSendsTheFlockToThePointerClampedToTheArena() {
		Build();
		Play.Run("key Space");
		Flock.maxEntityCount = 25;
		IdleFor(5f);
		// Pixel (700, 225) hits the ground at x = 8, z = -2, yet the marker is expected at x = 6,
		// two units further in.
		Assert.Contains("marker=(6.0,0.0,-2.0)", Play.Run("left 700 225"));
		Assert.Contains("flock=(6.0,-2.0)", Play.Run("wait 4"));
		Assert.All(Flock.agents, a => Assert.True(Animated(a, "Idle")));
		Play.Run("wait 1.1");
		Assert.All(Flock.agents, a => Assert.NotEqual(new Vector3(6f, 0f, -2f), a.destination));
	}

	[Fact]
	public void AnIdleChickenWandersWithinThreeUnitsButNotWhileAnOrderIsPending() {
		Build();
		IdleFor(1f);
		var chicken = Flock.agents[0];
		var target = new Vector3(-6f, 0f, -6f);
		chicken.GetComponent<Entity>().MoveTo(target);
		Play.Run("wait 2");
		Assert.Equal(target, chicken.destination);
		Play.Run("wait 1.5");
		Assert.NotEqual(target, chicken.destination);
		Assert.InRange(chicken.destination.x, -9f, -3f);
	}

	[Fact]
	public void BreedingAddsAChickenEverySpawnTimeUpToTheMaximum() {
		Build();
		Play.Run("key Space");
		Game.enableSpawning = false;
		// Steps one frame at a time, for at most four seconds, until a 26th chicken appears.
		for (int frame = 0; frame < 200 && Flock.agents.Count == 25; frame++)
			Play.Run("wait 0.02");
		Assert.InRange(Game.elapsedTime, 2.95f, 3.05f);
		Assert.Contains(Flock.agents.Take(25), a => a.transform.position == Flock.agents[25].transform.position);
		Flock.maxEntityCount = 26;
		Assert.Contains("chickens=26", Play.Run("wait 3.1"));
	}

	[Fact]
	public void BladeWavesStartTwoSecondsIntoPlay() {
		Build();
		Play.Run("key Space");
		Assert.Contains("signs=0", Play.Run("wait 1.9"));
		Play.Run("wait 0.2");
		int signs = Count("Sign");
		Assert.InRange(signs, 1, 2);
		Assert.Contains($"blades={signs}", Play.Run("wait 2"));
		Play.Run("wait 6");
		Assert.Equal(1f, Game.difficulty);
	}

	[Fact]
	public void AWaveHasAtLeastOneBladeAndNeverUsesASpawnPointTwice() {
		for (int seed = 0; seed < 20; seed++) {
			Build();
			Random.InitState(seed);
			Play.Run("key Space");
			// Even seeds use difficulty 0 and expect exactly one blade; odd seeds use 1 and allow
			// up to eight.
			Game.difficulty = Game.difficultyRate = seed % 2;
			Play.Run("wait 4.1");
			var blades = Engine.scene.Where(g => g.name == "Saw Blade").Select(g => (g.transform.position.x, g.transform.position.z)).ToList();
			Assert.InRange(blades.Count, 1, seed % 2 * 7 + 1);
			Assert.Equal(blades.Distinct().Count(), blades.Count);
		}
	}

	[Fact]
	public void WarningSignPulsesOverItsSpawnPointThenFadesOut() {
		Build();
		Point(0).ShowWarningSign(2.5f);
		Play.Run("wait 0.1");
		var sign = Engine.scene.Single(g => g.name == "Sign").GetComponent<Image>();
		// Point 0 at (-4, 0, 7) gives viewport x = -4 / 21.33 + 0.5 = 0.3125 and y = 7 / 16 + 0.5
		// = 0.9375, which the sign's anchors are expected to match.
		Assert.Equal(0.3125f, sign.rectTransform.anchorMin.x, 3);
		Assert.Equal(0.9375f, sign.rectTransform.anchorMax.y, 3);
		var color = sign.color;
		Play.Run("wait 0.1");
		Assert.NotEqual(color, sign.color);
		Point(0).ShowWarningSign(2.5f);
		Assert.True(Animated(sign, "FadeOut"));
		Play.Run("wait 2.6");
		Assert.All(Engine.scene.Where(g => g.name == "Sign"), g => Assert.True(Animated(g.transform, "FadeOut")));
		Assert.Contains("signs=0", Play.Run("wait 5"));
	}

	[Fact]
	public void SawBladesFallCreepUntilTheyLandThenSlideOffAndAreRemoved() {
		Build();
		Point(0).SpawnSawBlade();
		Point(9).SpawnSawBlade();
		var blades = Engine.scene.Where(g => g.name == "Saw Blade").Select(g => g.transform).ToArray();
		// Point 9 lies on the x edge, and its blade is expected to be turned 90 degrees about y.
		Assert.Equal(90f, blades[1].eulerAngles.y);
		Play.Run("wait 1");
		Assert.InRange(blades[0].position.y, 9f, 11f);
		Assert.Equal(6.6f, blades[0].position.z, 1);
		Assert.Equal(6.6f, blades[1].position.x, 1);
		Play.Run("wait 1");
		// A landed blade rests at -0.5 + (1 + 1) / 2 = 0.5, from the ground's centre plus half of
		// each box height.
		Assert.Equal(0.5f, blades[0].position.y);
		Assert.NotEqual(0f, blades[0].eulerAngles.z);
		float z = blades[0].position.z;
		Play.Run("wait 0.1");
		Assert.InRange(z - blades[0].position.z, 0.41f, 0.79f);
		Play.Run("wait 2");
		z = blades[0].position.z;
		Play.Run("wait 0.1");
		Assert.Equal(0.4f, z - blades[0].position.z, 2);
		Assert.Contains("blades=0", Play.Run("wait 8"));
	}

	[Fact]
	public void ABladeKillsTheChickenItTouches() {
		Build();
		Play.Run("key Space");
		Play.Run("wait 1.5");
		var chicken = Flock.agents[0];
		// The chicken is moved and told to stay there, and a blade is created on the same spot, so
		// their boxes overlap on the next frame.
		chicken.GetComponent<Entity>().MoveTo(chicken.transform.position = new Vector3(5f, 0f, -5f));
		Object.Instantiate(Point(0).sawBladePrefab, chicken.transform.position, Quaternion.identity);
		Assert.Contains("chickens=24", Play.Run("wait 0.02"));
		Assert.Equal(1, Game.deathsPerSecond);
		Assert.Equal(0.52f, Game.elapsedTime, 2);
		Assert.Equal(1, Count("Death Particles"));
		Assert.All(Engine.scene.Where(g => g.name == "Sound"), g => Assert.InRange(g.GetComponent<AudioSource>().pitch, 1f, 2f));
		Assert.Equal(1, Count("Sound"));
		Play.Run("wait 1.1");
		Assert.Equal(0, Count("Sound"));
	}

	[Fact]
	public void DeathsCountOnlyWhilePlayingAndTheMortalityLimitEndsTheGame() {
		Build();
		Kill(1);
		Assert.Equal(0, Game.deathsPerSecond);
		Play.Run("key Space");
		Kill(6);
		Assert.Equal(6, Game.deathsPerSecond);
		Assert.Equal(0f, Game.elapsedTime);
		Assert.Contains("state=Playing", Play.Run("wait 0.1"));
		float fill = Game.mortalityRateBars[0].fillAmount;
		Assert.InRange(fill, 0.01f, 0.4f);
		Assert.All(Game.mortalityRateBars, b => Assert.Equal(fill, b.fillAmount));
		Kill(9);
		var targets = Flock.agents.Select(a => a.destination).ToList();
		Assert.Contains("state=GameOver", Play.Run("wait 0.02"));
		Assert.All(Flock.agents.Select(a => a.destination).Zip(targets), p => Assert.NotEqual(p.First, p.Second));
	}

	[Fact]
	public void BladesThatKillTheWholeFlockEndTheGame() {
		Build();
		Play.Run("key Space");
		IdleFor(10f);
		// Pixel (250, 300) maps to x = -4, z = 0, which is the column of Point(0), the point whose
		// blade is spawned next.
		Play.Run("left 250 300");
		Point(0).SpawnSawBlade();
		Assert.Matches("state=GameOver chickens=0 .* gameover=shown", Play.Run("wait 4"));
		// The game-over text is expected to be moved to the end of the canvas's children, where it
		// is drawn last.
		Assert.Same(Game.gameOverText.transform, GameObject.FindGameObjectWithTag("Canvas").transform.children.Last());
		Assert.Equal(new[] { false, false }, Hud);
		Assert.Contains("signs=0", Play.Run("wait 8"));
	}

	[Fact]
	public void RestartBringsBackTheStartingFlockClockAndWaves() {
		Build();
		Play.Run("key Space");
		Play.Run("wait 1");
		Kill(15);
		Assert.Contains("state=GameOver", Play.Run("key Space"));
		Game.entityStartCount = 5;
		// With 10 survivors and a start count of 5, restart is expected to keep the last five and
		// drop the first five.
		var survivors = Flock.agents.Skip(5).ToList();
		Play.Run("key R");
		Assert.Equal(survivors, Flock.agents);
		Assert.Equal(0, Game.deathsPerSecond);
		Kill(5);
		Assert.Contains("state=GameOver", Play.Run("wait 0.02"));
		Game.entityStartCount = 25;
		Play.Run("key R");
		Assert.Matches("state=Playing chickens=25 time=0.02 .* gameover=hidden", Play.Run("wait 0.02"));
		Assert.All(Flock.agents, a => Assert.True(a.transform.position.magnitude < 3.1f));
		Assert.InRange(Game.difficulty, 0f, 0.01f);
		Assert.Equal(new[] { true, true }, Hud);
		Assert.Contains("signs=0", Play.Run("wait 1.9"));
		Assert.DoesNotContain("signs=0", Play.Run("wait 0.2"));
	}

	[Fact]
	public void EscapeQuits() {
		Build();
		Assert.Equal("quit", Play.Run("key Escape"));
	}

	[Fact]
	public void RightClickSpawnsAChickenWhereTheRayHitsOnlyInTheEditor() {
		Build();
		// Outside the editor, a right click is expected to add nothing.
		Play.Run("right 550 225");
		Application.isEditor = true;
		// Pixel (790, 590) maps to about x = 10.4, z = 7.7, past the ground's edge at 8, so the
		// ray hits nothing. Pixel (550, 225) maps to x = 4, z = -2.
		Play.Run("right 790 590");
		Assert.Equal(25, Flock.agents.Count);
		Play.Run("right 550 225");
		Application.isEditor = false;
		Assert.Equal(4f, Flock.agents[25].transform.position.x, 3);
		Assert.Equal(-2f, Flock.agents[25].transform.position.z, 3);
	}

	[Fact]
	public void RandomPitchPicksAPitchOnStart() {
		Build();
		var sound = Object.Instantiate(Flock.prefab.GetComponent<Entity>().audioSourcePrefab, Vector3.zero, Quaternion.identity).GetComponent<AudioSource>();
		Play.Run("wait 0.02");
		Assert.InRange(sound.pitch, 1f, 2f);
		Assert.NotEqual(1f, sound.pitch);
	}

	[Fact]
	public void OnlyTheFirstControllersClaimInstance() {
		Build();
		var (game, flock, extra) = (Game, Flock, new GameObject("Extra"));
		// Engine.Frame runs Awake on every script whether or not it is enabled, yet the first
		// instances are expected to stay.
		extra.AddComponent<GameController>().enabled = false;
		extra.AddComponent<EntityController>();
		Play.Run("wait 0.02");
		Assert.Same(game, Game);
		Assert.Same(flock, Flock);
		Build();
		Assert.NotSame(game, Game);
	}
}
