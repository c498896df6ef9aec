using UnityEngine;

public class RandomPitch : MonoBehaviour {

	// Use this for initialization
	void Start () {
		// Pitch is picked once per instance between 1 and 2, the same range as the death sound.
		GetComponent<AudioSource> ().pitch = Random.Range (1f, 2f);
	}
}
