using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Console = System.Console;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests {
	static GameController Game => GameController.instance;
	static EntityController Flock => EntityController.instance;
	static bool Animated(Component c, string name) => c.GetComponentInParent<Animator>().GetBool(name);
	static int Count(string name) => Engine.scene.Count(g => g.name == name);

	static void Kill(int count) {
		while (count-- > 0)
			Flock.KillEntity(Flock.agents[0].GetComponent<Entity>());
	}

	[Fact]
	public void AnyKeyStartsOnlyFromTheStartScreen() {
		Assert.StartsWith("state=StartScreen chickens=25 time=0.00", Play.Build());
		Assert.All(Flock.agents, a => Assert.True(a.transform.position.magnitude < 3.1f && a.GetComponent<Entity>().isMoving));
		Assert.Contains("state=Playing", Play.Run("key R"));
		Assert.False(Game.startText.activeSelf);
		Assert.True(Animated(Game.chickenCountText, "FadeIn") && Animated(Game.mortalityBar.transform, "FadeIn") && Animated(Game.timeText, "FadeIn"));
	}

	[Fact]
	public void ClockShowsPlayTimeAndROnlyRestartsAfterGameOver() {
		Play.Build();
		Play.Run("wait 1");
		Play.Run("key Space");
		Assert.Contains("time=1.00", Play.Run("wait 1"));
		Assert.Contains("time=1.02", Play.Run("key R"));
	}

	[Fact]
	public void BreedingAddsAChickenEverySpawnTimeUpToTheMaximum() {
		Play.Build();
		Play.Run("key Space");
		while (Flock.agents.Count == 25)
			Play.Run("wait 0.02");
		Assert.InRange(Game.elapsedTime, 2.95f, 3.05f);
		Assert.Contains(Flock.agents.Take(25), a => a.transform.position == Flock.agents[25].transform.position);
		Flock.maxEntityCount = 26;
		Assert.Contains("chickens=26", Play.Run("wait 3.1"));
	}

	[Fact]
	public void BladeWavesStartTwoSecondsIntoPlay() {
		Play.Build();
		Play.Run("key Space");
		Assert.Contains("signs=0", Play.Run("wait 1.9"));
		Play.Run("wait 0.2");
		int signs = Count("Sign");
		Assert.InRange(signs, 1, 2);
		Play.Run("wait 2");
		Assert.Equal(signs, Count("Saw Blade"));
		Play.Run("wait 6");
		Assert.Equal(1f, Game.difficulty);
	}

	[Fact]
	public void AWaveHasAtLeastOneBladeAndNeverUsesASpawnPointTwice() {
		for (int seed = 0; seed < 20; seed++) {
			Play.Build();
			Random.InitState(seed);
			Game.difficulty = seed % 2;
			typeof(GameController).GetMethod("SpawnBladesRandomly", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Game, null);
			Play.Run("wait 2.1");
			var blades = Engine.scene.Where(g => g.name == "Saw Blade").Select(g => (g.transform.position.x, g.transform.position.z)).ToList();
			Assert.InRange(blades.Count, 1, seed % 2 * 7 + 1);
			Assert.Equal(blades.Distinct().Count(), blades.Count);
		}
	}

	[Fact]
	public void WarningSignPulsesOverItsSpawnPointThenFadesOut() {
		Play.Build();
		var point = Engine.scene.Select(g => g.GetComponent<SawBladeSpawn>()).First(p => p != null);
		point.ShowWarningSign(2.5f);
		Play.Run("wait 0.1");
		var sign = Engine.scene.Single(g => g.name == "Sign").GetComponent<Image>();
		Assert.Same(GameObject.FindGameObjectWithTag("Canvas").transform, sign.transform.parent);
		Assert.Equal(0.3125f, sign.rectTransform.anchorMin.x, 3);
		Assert.Equal(0.9375f, sign.rectTransform.anchorMax.y, 3);
		var color = sign.color;
		Play.Run("wait 0.1");
		Assert.NotEqual(color, sign.color);
		point.ShowWarningSign(2.5f);
		Assert.True(sign.GetComponent<Animator>().GetBool("FadeOut"));
		Play.Run("wait 2.4");
		Assert.Equal(1, Engine.scene.Count(g => g.name == "Sign" && !g.GetComponent<Animator>().GetBool("FadeOut")));
		Play.Run("wait 0.2");
		Assert.Equal(2, Engine.scene.Count(g => g.name == "Sign" && g.GetComponent<Animator>().GetBool("FadeOut")));
		Assert.Contains("signs=0", Play.Run("wait 5"));
	}

	[Fact]
	public void MortalityBarsEaseTowardDeathsPerSecondAndTheLimitEndsTheGame() {
		Play.Build();
		Play.Run("key Space");
		Kill(6);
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
	public void DeathsCountTowardMortalityAndTheClockOnlyWhilePlaying() {
		Play.Build();
		Kill(1);
		Assert.Equal(0, Game.deathsPerSecond);
		Play.Run("key Space");
		Play.Run("wait 1.5");
		Kill(1);
		Assert.Equal(1, Game.deathsPerSecond);
		Assert.Equal(0.5f, Game.elapsedTime, 2);
		Kill(1);
		Assert.Equal(0f, Game.elapsedTime);
	}

	[Fact]
	public void AnEmptyFlockEndsTheGameOnlyWhilePlaying() {
		Play.Build();
		Kill(25);
		Assert.Contains("state=StartScreen", Play.Run("wait 0.1"));
		Play.Run("key Space");
		Assert.Contains("state=GameOver", Play.Run("wait 0.02"));
		Assert.True(Animated(Game.gameOverText, "GameOver"));
		Assert.Same(Game.gameOverText.transform, GameObject.FindGameObjectWithTag("Canvas").transform.children.Last());
		Assert.False(Animated(Game.chickenCountText, "FadeIn") || Animated(Game.mortalityBar.transform, "FadeIn"));
		Assert.Contains("signs=0", Play.Run("wait 5"));
	}

	[Fact]
	public void RestartBringsBackTheStartingFlockClockAndWaves() {
		Play.Build();
		Play.Run("key Space");
		Play.Run("wait 1");
		Kill(15);
		Play.Run("wait 1.1");
		Assert.Contains("state=GameOver", Play.Run("key Space"));
		Game.entityStartCount = 5;
		var survivors = Flock.agents.Skip(5).ToList();
		Play.Run("key R");
		Assert.Equal(survivors, Flock.agents);
		Assert.Equal(0, Game.deathsPerSecond);
		Kill(5);
		Play.Run("wait 0.02");
		Game.entityStartCount = 25;
		Assert.Contains("state=Playing chickens=25", Play.Run("key R") + Play.Run("wait 0.02"));
		Assert.All(Flock.agents, a => Assert.True(a.transform.position.magnitude < 3.1f));
		Assert.InRange(Game.elapsedTime, 0f, 0.03f);
		Assert.InRange(Game.difficulty, 0f, 0.01f);
		Assert.False(Animated(Game.gameOverText, "GameOver"));
		Assert.True(Animated(Game.chickenCountText, "FadeIn") && Animated(Game.mortalityBar.transform, "FadeIn"));
		Assert.Contains("signs=0", Play.Run("wait 1.9"));
		Assert.DoesNotContain("signs=0", Play.Run("wait 0.2"));
	}

	[Fact]
	public void EscapeQuits() {
		Play.Build();
		Assert.Equal("quit", Play.Run("key Escape"));
	}

	[Fact]
	public void RandomPitchPicksAPitchOnStart() {
		Play.Build();
		var sound = Object.Instantiate(Flock.prefab.GetComponent<Entity>().audioSourcePrefab, Vector3.zero, Quaternion.identity).GetComponent<AudioSource>();
		Play.Run("wait 0.02");
		Assert.InRange(sound.pitch, 1f, 2f);
		Assert.NotEqual(1f, sound.pitch);
	}

	[Fact]
	public void OnlyTheFirstControllersClaimInstanceAndASecondLogs() {
		Play.Build();
		var (game, flock, error, log) = (Game, Flock, Console.Error, new StringWriter());
		var extra = new GameObject("Extra");
		extra.AddComponent<GameController>().enabled = false;
		extra.AddComponent<EntityController>();
		Console.SetError(log);
		Play.Run("wait 0.02");
		Console.SetError(error);
		Assert.Same(game, Game);
		Assert.Same(flock, Flock);
		Assert.Equal(2, log.ToString().Split("Two instance already exists!").Length - 1);
		Play.Build();
		Assert.NotSame(game, Game);
	}
}
