using UnityEngine;

public class InfiniteRotation: MonoBehaviour {
	[SerializeField]
	private Vector3 rotationSpeed;
	// Update is called once per frame
	void Update () {
		// Speed is degrees per second per axis; (0,90,0) makes a quarter turn each second.
		transform.Rotate(
			this.rotationSpeed * Time.deltaTime, Space.Self);
	}
}
