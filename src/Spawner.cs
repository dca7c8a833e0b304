/*
 * Repeatedly creates a person of this spawner's tribe at the centre of its block inside the level,
 * at an interval drawn once between 2 and 3 seconds; each spawn schedules the next, and OnDestroy
 * cancels the pending one.
 */
using UnityEngine;
using com.draritec.lib;

public class Spawner : MonoBehaviour {
	public float spawnEvery;
	public Block spawner;
	public int tribe;

	// Use this for initialization
	void Start () {
		spawnEvery = Maths.RandomFloat (2, 3);
		Delays.Invoke (SpawnNow, spawnEvery);
	}

	
	void SpawnNow() {
		// A missing block ends the chain, since nothing is rescheduled.
		if (spawner == null)
			return;
		GameObject person = Instantiate(Resources.Load ("sprites/person")) as GameObject;
		person.transform.SetParent (Game.inst.level.transform, false);
		person.transform.localPosition = (Vector2)spawner.block.transform.localPosition + Game.halfBlock;
		person.GetComponent<Person> ().SetTribe (tribe);
		Delays.Invoke (SpawnNow, spawnEvery);
	}

	void OnDestroy() {
		Delays.Forget (SpawnNow);
	}
}
