/*
 * Moves a spinning saw blade along world -z or -x, depending on its direction. It crawls at a
 * tenth of its speed until its first collision, then bursts to double speed and settles back to
 * normal speed.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
[SelectionBase]
public class SawBlade : MonoBehaviour {
	
	public Transform model;
	public float movementSpeed;
	Rigidbody rigidBody;
	public SawBladeSpawn.Direction direction;
	public float rotationSpeed = 5f;
	float speedMultiplier = 1f;
	float touchedGround = 0.1f;

	void Start () {
		rigidBody = GetComponent<Rigidbody> ();
	}
	
	void Update () {

		model.Rotate (Vector3.forward, rotationSpeed);

		if (direction == SawBladeSpawn.Direction.zAxis) {
			rigidBody.MovePosition (transform.position + Vector3.back * Time.deltaTime * movementSpeed * speedMultiplier * touchedGround);
		}

		if (direction == SawBladeSpawn.Direction.xAxis) {
			rigidBody.MovePosition (transform.position + Vector3.left * Time.deltaTime * movementSpeed * speedMultiplier * touchedGround);
		}

		// After each collision the boost decays from 2 by 1 per second, reaching normal speed one
		// second later.
		speedMultiplier -= Time.deltaTime;
		if (speedMultiplier < 1f)
			speedMultiplier = 1f;

		if (transform.position.y < -100f) {
			Destroy (gameObject);
		}
	}

	void OnCollisionEnter (Collision collision) {
		speedMultiplier = 2f;
		touchedGround = 1f;
	}
}
