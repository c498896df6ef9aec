/*
 * Runs the round through the states StartScreen, Playing and GameOver, with R restarting play, and
 * refreshes the survival timer, creature count and mortality bars each frame. While spawning is
 * enabled, difficulty rises and saw blades drop at random spawn points behind warning signs. A
 * round is lost when no creatures remain or when deaths in the current one-second window reach
 * maxDeathsPerSecond; both are read from state that EntityController fills.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GameController : MonoBehaviour {
	[Range(0f, 1f)]
	public float difficulty = 0f;
	public float difficultyRate = 0.1f;
	public AnimationCurve difficultyCurve;
	float spawnDelay = 0f;
	float t = 0f;
	public TextMeshProUGUI chickenCountText;
	public TextMeshProUGUI gameOverText;
	public GameObject startText;
	public Image[] mortalityRateBars;
	public int deathsPerSecond = 0;
	float mortalityTime = 0f;
	public int entityStartCount = 25;
	public GameObject mortalityBar;
	public TextMeshProUGUI timeText;
	public float elapsedTime = 0f;

	public static GameController instance;

	[SerializeField]
	List<SawBladeSpawn> spawnPoints = new List<SawBladeSpawn>();
	public int maxDeathsPerSecond = 15;
	public GameState gameState = GameState.StartScreen;
	public bool enableSpawning = false;

	public enum GameState {
		Playing,
		Paused,
		GameOver,
		StartScreen
	}

	void Awake () {
		if (instance == null) {
			instance = this;
		} else {
			Debug.LogWarning ("Two instance already exists!");
		}
	}

	// Use this for initialization
	void Start () {
		spawnDelay = 2f;
        SpawnEntities(entityStartCount, 3f);
	}
	
	// Update is called once per frame
	void Update () {
		if (Application.isPlaying && Input.GetKeyDown(KeyCode.Escape))
            Application.Quit();
		

		if (gameState == GameController.GameState.Playing) {
			elapsedTime += Time.deltaTime;
			timeText.text = elapsedTime.ToString ("0.00");
		}
        
		chickenCountText.text = EntityController.instance.agents.Count.ToString ();

		if (EntityController.instance.agents.Count == 0 && gameState == GameController.GameState.Playing) {
			GameOver ();
		}

		if (Input.anyKeyDown && gameState == GameState.StartScreen) {
			gameState = GameState.Playing;
			enableSpawning = true;
			startText.SetActive (false);
			chickenCountText.GetComponentInParent<Animator> ().SetBool ("FadeIn", true);
			mortalityBar.GetComponent<Animator> ().SetBool ("FadeIn", true);
			timeText.GetComponent<Animator> ().SetBool ("FadeIn", true);
		}

		if (Input.GetKeyDown (KeyCode.R) && gameState == GameController.GameState.GameOver) {
			Reset ();
		}

		if (enableSpawning) {
			// With difficultyRate 0.1, difficulty caps at 1 after ten seconds. The next wave then
			// waits a random time in [3, 3 + 4 × difficulty), which is 3 to 7 seconds at full
			// difficulty.
			difficulty += Time.deltaTime * difficultyRate;
			difficulty = Mathf.Clamp01 (difficulty);
			if (t >= spawnDelay) {
				SpawnBladesRandomly ();
				t = 0f;
				spawnDelay = Random.Range (3f, 3f + (4f * difficulty));
			} else {
				t += Time.deltaTime;
			}
		}

		// This is the share of the death limit reached. With maxDeathsPerSecond 15, six deaths
		// give 0.4, and fifteen give 1, which ends the round.
		float mortalityFraction = Mathf.Clamp01 (deathsPerSecond * (1f / maxDeathsPerSecond));

		// The gap is measured from the first bar but applied to all of them, so every bar closes
		// five times that gap per second.
		float gap = mortalityFraction - mortalityRateBars [0].fillAmount;

		for (int i = 0; i < mortalityRateBars.Length; i++) {
			mortalityRateBars [i].fillAmount += gap * Time.deltaTime * 5f;
		}

		if (mortalityFraction >= 1f) {
			GameOver ();
		}

		if (mortalityTime >= 1f) {
			deathsPerSecond = 0;
			mortalityTime = 0f;
		} else {
			mortalityTime += Time.deltaTime;
		}
	}

	void GameOver () {
		gameState = GameState.GameOver;
		enableSpawning = false;
		gameOverText.GetComponent<Animator> ().SetBool ("GameOver", true);
		gameOverText.transform.SetAsLastSibling ();
		chickenCountText.GetComponentInParent<Animator> ().SetBool ("FadeIn", false);
		mortalityBar.GetComponent<Animator> ().SetBool ("FadeIn", false);


        // The survivors wander. EntityController's breeding and click steering also stop, because
        // both need the Playing state.
        for (int i = 0; i < EntityController.instance.agents.Count; i++) {
            EntityController.instance.agents[i].GetComponent<Entity>().MoveToRandomPosition();
        }
    }

	IEnumerator DestroyAliveEntitiesOverTime (int count) {
		// The agents are copied first because KillEntity shrinks the live list during the loop.
		// count must not exceed the number copied.
		Entity[] entitiesToDestroy = new Entity[EntityController.instance.agents.Count];

		for (int i = 0; i < EntityController.instance.agents.Count; i++) {
			entitiesToDestroy [i] = EntityController.instance.agents [i].GetComponent<Entity> ();
		}

		for (int i = count - 1; i >= 0; i--) {
			if (entitiesToDestroy [i] != null) {
				EntityController.instance.KillEntity (entitiesToDestroy [i]);
			}
			yield return new WaitForSeconds (Random.Range (0f, 0.05f));
		}
	}

	void Reset () {
		// A positive remainder spawns the shortfall. A negative one kills the surplus: with 25 as
		// the start count and 30 alive, indices 4 down to 0 are killed, descending so that each
		// removal leaves the lower indices in place.
		int remainder = entityStartCount - EntityController.instance.agents.Count;
		elapsedTime = 0f;
		deathsPerSecond = 0;

		// These kills happen before the state returns to Playing, so they add no deaths and cost
		// no survival time.
		if (remainder < 0) {
			for (int i = Mathf.Abs (remainder) - 1; i >= 0; i--) {
				EntityController.instance.KillEntity (EntityController.instance.agents [i].GetComponent<Entity> ());
			}
		} else {
			SpawnEntities (remainder, 3f);
		}

		gameState = GameController.GameState.Playing;
		difficulty = 0f;
		t = 0f;
		spawnDelay = 2f;

		gameOverText.GetComponent<Animator> ().SetBool ("GameOver", false);
		EntityController.instance.ResetSpawnTimer ();
		enableSpawning = true;
		chickenCountText.GetComponentInParent<Animator> ().SetBool ("FadeIn", true);
		mortalityBar.GetComponent<Animator> ().SetBool ("FadeIn", true);
	}

	void SpawnEntities (int amount, float radius) {
		for (int i = 0; i < amount; i++) {
			Vector2 circlePoint = Random.insideUnitCircle * radius;
			Entity entity = EntityController.instance.SpawnEntity (new Vector3 (circlePoint.x, 0f, circlePoint.y));
			entity.MoveToRandomPosition ();
		}
	}

	void SpawnBladesRandomly () {
		// Up to spawnPoints.Count - 2 points fire, scaled by the difficulty curve. For example, 6
		// points and a curve value of 0.5 give spawnAmount 2, so the wave has 1 or 2 blades; a
		// spawnAmount of 0 still yields one blade.
		int spawnAmount = Mathf.RoundToInt ((spawnPoints.Count - 2) * difficultyCurve.Evaluate(Mathf.Clamp(difficulty, 0f, 1f)));
		int amount = Random.Range (1, spawnAmount + 1);
		List<int> indices = new List<int> ();

		for (int i = 0; i < spawnPoints.Count; i++)
			indices.Add (i);

		// Each picked index is removed, so no point fires twice in a wave.
		for (int i = 0; i < amount; i++) {
			int rand = Random.Range (0, indices.Count);
			spawnPoints [indices [rand]].SpawnSawBlade (2f);
			spawnPoints [indices [rand]].ShowWarningSign (2.5f);
			indices.RemoveAt (rand);
		}
	}
}
