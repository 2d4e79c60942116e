/*
 * Destroys its game object once more than lifeSpan seconds of frame time have passed.
 */
using UnityEngine;
public class DestroyYourself: MonoBehaviour {
	[SerializeField]
	private float lifeSpan;
	void Update(){
		lifeSpan -= Time.deltaTime;
		if(lifeSpan < 0)
			Destroy (this.gameObject);
	}
}
