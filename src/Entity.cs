/*
 * Drives one NavMesh creature. It walks to points it is ordered to, switches its animator to idle
 * when it arrives, and after a random idle period wanders to a nearby random point unless an order
 * is still pending. Touching a trigger tagged "Saw Blade" hands it to
 * EntityController.instance.KillEntity, which then calls PlayDeathSound before destroying it.
 */
using UnityEngine;
using UnityEngine.AI;

public class Entity : MonoBehaviour {
	NavMeshAgent agent;
	Animator animator;
	public bool isMoving = false;
	public float idleTimeMin = 1f;
	public float idleTimeMax = 5f;
	public bool allowRandomMovemnt = false;
	float idleTime = 0f;
	float t = 0f;
	public GameObject deathParticles;
	public GameObject audioSourcePrefab;
	public AudioClip splashSound;

	void Awake() {
		agent = GetComponent<NavMeshAgent> ();
		animator = GetComponentInChildren<Animator> ();
		idleTime = Random.Range (idleTimeMin, idleTimeMax);
		// This overrides any inspector value, so every entity starts able to wander.
		allowRandomMovemnt = true;
	}

	void Update() {
		// Animate standing
		if (agent.remainingDistance < 0.5f && isMoving && agent.velocity != Vector3.zero) {
			// Arrival counts only while isMoving is set and the agent still has nonzero velocity.
			// Reaching any target, ordered or random, lets the entity wander again.
			animator.SetBool ("Idle", true);
			isMoving = false;
			allowRandomMovemnt = true;
		}

		// t counts seconds. After a random idleTime in [idleTimeMin, idleTimeMax) the entity
		// wanders only if no player order is pending, and the timer restarts either way.
		if (t >= idleTime) {
			if (allowRandomMovemnt) 
				MoveToRandomPosition ();
			t = 0f;
			idleTime = Random.Range (idleTimeMin, idleTimeMax);
		} else {
			t += Time.deltaTime;
		}


	}

	public void MoveTo (Vector3 position) {
		if (agent != null) {
			agent.destination = position;
			animator.SetBool ("Idle", false);
			isMoving = true;
			allowRandomMovemnt = false;
			// Each order restarts the idle timer, which runs on while the entity walks.
			t = 0f;
			idleTime = Random.Range (idleTimeMin, idleTimeMax);
		}
	}

	public void MoveToRandomPosition() {
		isMoving = true;
		animator.SetBool ("Idle", false);
		Vector2 circlePoint = Random.insideUnitCircle;
		// Each axis offset is the unit-circle coordinate times its own factor in [-3, 3), so it
		// stays within 3 units. For example, circle point (0.5, -0.2) with factors 2 and -1 gives
		// an offset of (1, 0.2). Unlike MoveTo, this leaves allowRandomMovemnt unchanged.
		agent.destination = new Vector3 (transform.position.x + circlePoint.x * Random.Range (-3f, 3f), transform.position.y, transform.position.z + circlePoint.y * Random.Range (-3f, 3f));
	}

	void OnTriggerEnter(Collider other) {
		if (other.tag == "Saw Blade") {
			EntityController.instance.KillEntity (this);
		}
	}

	public void PlayDeathSound () {
		GameObject go = GameObject.Instantiate (audioSourcePrefab, transform.position, Quaternion.identity);
		AudioSource audioSource = go.GetComponent<AudioSource> ();
		audioSource.clip = splashSound;
		audioSource.pitch = Random.Range (1f, 2f);
		audioSource.Play ();
		// The temporary audio object lives as long as the clip, so the sound plays out even though
		// KillEntity destroys the entity right after this call.
		Destroy (go, audioSource.clip.length);
	}
}
