/*
 * Marks a drop point for saw blades and shows a pulsing warning image over it on the canvas tagged
 * "Canvas". GameController calls a 2-second delayed spawn together with a 2.5-second warning.
 */
using UnityEngine;
using UnityEngine.UI;

public class SawBladeSpawn : MonoBehaviour {
	public GameObject sawBladePrefab;
	public float spawnHeight = 15f;
	public Image warningSign;
	public float colorChangeSpeed;
	public Color startColor;
	public Color endColor;
	Image sign;

	public enum Direction {
		zAxis,
		xAxis
	}

	public Direction direction;

	// Use this for initialization
	void Start () {

	}
	
	// Update is called once per frame
	void Update () {
		// The color swings between startColor and endColor by |sin(time × colorChangeSpeed)|,
		// which stays in [0, 1].
		if (sign != null && sign.enabled)
			sign.color = Color.Lerp(startColor, endColor, Mathf.Abs(Mathf.Sin (Time.time * colorChangeSpeed)));
	}

	public void SpawnSawBlade () {
		Vector3 position = transform.position;
		position.y = spawnHeight;
		GameObject go = GameObject.Instantiate (sawBladePrefab, position, Quaternion.identity);
		go.GetComponent<SawBlade> ().direction = direction;


        if (direction == SawBladeSpawn.Direction.xAxis)
        {
            // Blades spawn with identity rotation; those moving along x are turned 90 degrees
            // about y.
            go.transform.Rotate(Vector3.up, 90);
        }
	}

	public void SpawnSawBlade (float delay) {
		// Invoke calls the parameterless overload by name after delay seconds.
		Invoke ("SpawnSawBlade", delay);
	}

	public void ShowWarningSign () {
		if (sign != null)
			HideWarningSign ();
		sign = Instantiate (warningSign, GameObject.FindGameObjectWithTag ("Canvas").transform);
		sign.rectTransform.anchorMin = Camera.main.WorldToViewportPoint(transform.position);
		sign.rectTransform.anchorMax = Camera.main.WorldToViewportPoint(transform.position);
		sign.enabled = true;
	}

	public void ShowWarningSign (float duration) {
		ShowWarningSign ();
		// Any hide still pending from an earlier warning is cancelled, so it cannot fade the new
		// sign early.
		CancelInvoke ("HideWarningSign");
		Invoke ("HideWarningSign", duration);
	}

	public void HideWarningSign () {
		sign.GetComponent<Animator> ().SetBool ("FadeOut", true);
		Destroy (sign.gameObject, 5f);
	}
}
