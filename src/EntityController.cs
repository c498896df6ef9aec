/*
 * Holds the shared list of live creature agents and is where that list is added to or removed
 * from. It breeds clones at random members' positions on a timer and sends every creature to the
 * clicked ground point. When a creature dies it removes its agent, spawns the death effects and
 * updates GameController's death metrics. The first Awake sets the static instance; later copies
 * only log a warning.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.AI;

public class EntityController : MonoBehaviour {
	public GameObject prefab;
	public float spawnTime;
	float t = 0f;
	public Transform marker;
	public int maxEntityCount = 100;
	public Plane groundPlane = new Plane(Vector3.up, 0);
	public static EntityController instance;

	public List<NavMeshAgent> agents = new List<NavMeshAgent>();

	void Awake () {
		if (instance == null) {
			instance = this;
		} else {
			Debug.LogWarning ("Two instance already exists!");
		}
	}

	// Use this for initialization
	void Start () {

	}

	public void ResetSpawnTimer () {
		t = 0f;
	}

	void Update() {
		if (GameController.instance.gameState == GameController.GameState.Playing) {
			if (t >= spawnTime) {
				// A new creature appears where a random existing one stands. With none left, or at
				// maxEntityCount, nothing spawns, but the timer still restarts.
				if (agents.Count > 0 && agents.Count < maxEntityCount) {
					SpawnEntity (agents [Random.Range (0, agents.Count)].transform.position);
				}
				t = 0f;
			} else {
				t += Time.deltaTime;
			}
		}


		if (Input.GetMouseButton (0) && GameController.instance.gameState == GameController.GameState.Playing) {
			Ray ray = Camera.main.ScreenPointToRay (Input.mousePosition);
			float distance;
			if (groundPlane.Raycast(ray, out distance)) {
				Vector3 newPosition = ray.GetPoint (distance);
				// The click point on the y = 0 plane is clamped to x and z in [-6, 6], so a click
				// at (9, 0, -2) sends every creature to (6, 0, -2).
				newPosition = new Vector3 (Mathf.Clamp (newPosition.x, -6f, 6f), 0f, Mathf.Clamp (newPosition.z, -6f, 6f));
                if (marker != null)
                {
                    marker.position = newPosition;
                }
				foreach (NavMeshAgent a in agents) {
					a.GetComponent<Entity> ().MoveTo (newPosition);
				}
			}
		}

		if (Application.isEditor && Input.GetMouseButton (1)) {
			Ray ray = Camera.main.ScreenPointToRay (Input.mousePosition);
			RaycastHit hit;

			if (Physics.Raycast(ray, out hit))
			{
				SpawnEntity (hit.point);
			}
		}
	}

	public Entity SpawnEntity (Vector3 position) {
		GameObject go = GameObject.Instantiate (prefab, position, Quaternion.identity);
		agents.Add (go.GetComponent<NavMeshAgent> ());
		return go.GetComponent<Entity> ();
	}

	public void KillEntity (Entity e) {
		// The agent is removed first, so the list no longer holds an agent whose object is about
		// to be destroyed.
		agents.Remove(e.GetComponent<NavMeshAgent>());
		GameObject.Instantiate(e.deathParticles, e.transform.position, Quaternion.identity);
		e.PlayDeathSound();
		Destroy (e.gameObject);

		// Metrics
		if (GameController.instance.gameState == GameController.GameState.Playing) {
			GameController.instance.deathsPerSecond++;
			GameController.instance.elapsedTime--;
			if (GameController.instance.elapsedTime < 0f)
				GameController.instance.elapsedTime = 0f;
		}
	}
}
