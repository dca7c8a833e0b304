/*
 * Walks a person sprite in a straight line and redirects it when its 2D trigger meets a block
 * found through Game.inst. Solid or collapsing blocks bounce it, a skull makes it 3.5 times faster
 * until a flower is touched, and water may start a fall tween that ends in FallenIntoWater and
 * then, two seconds later, Die. The tribe number picks which walk, flying or dying child sprite is
 * shown.
 */
using UnityEngine;
using com.draritec.lib;
using Holoville.HOTween;

public class Person : MonoBehaviour {
	public int tribe;
	Vector3 walkDir;
	float walkSpeed;
	bool drowning;
	bool murderous;

	/// <summary>
	/// Grows by 0.05 on each water bounce: the first water touch falls with chance 0.05, the next
	/// 0.10, then 0.15.
	/// </summary>
	float cliffFallChance = 0.05f;
	float murderousWalkMultiplier = 3.5f;

	void Start () {
		PickNewWalkDir ();
		walkSpeed = Maths.RandomFloat (7, 13);
		SetTribe (tribe);
	}

	public void SetTribe(int tribe) {
		this.tribe = tribe;
		// walk0 is switched off before walk+tribe is switched on, so for tribe 0 it still ends
		// visible.
		gameObject.FindChild ("walk0").SetActive (false);
		gameObject.FindChild ("walk" + tribe).SetActive (true);		
	}
	
	void Update () {
		transform.localPosition = transform.localPosition + walkSpeed * walkDir * Time.deltaTime * (murderous ? murderousWalkMultiplier : 1);
	}

	void PickNewWalkDir() {
		float ang = Mathf.Deg2Rad * Maths.RandomFloat (0, 360);
		walkDir = new Vector3 (Mathf.Sin (ang), Mathf.Cos (ang), 0);
	}

	void OnTriggerEnter2D(Collider2D other) {
		// A falling person ignores every further contact.
		if (drowning)
			return;

		if (Game.inst == null)
			return;

		Block block = Game.inst.BlockAtTile (other.gameObject);
		if (block == null)
			return;
		block.TouchedBy (this);
		if (block.collapsing) {
			BounceOffBlock (block);
			return;
		}

		switch (block.tile) {
		case Block.BlockType.ocean:
		case Block.BlockType.water:
			if (Maths.RandomChance(cliffFallChance)) {
				// Zero speed stops Update from fighting the tween over localPosition.
				walkSpeed = 0;
				Vector2 randomStartLoc = Game.halfBlock + Maths.RandomFloats2(-5.5f,0);
				HOTween.To(transform, 1.5f, new TweenParms().Prop("localPosition", block.block.transform.localPosition + (Vector3)randomStartLoc).Ease(EaseType.EaseOutCirc).OnComplete(FallenIntoWater));
				gameObject.FindChild ("walk" + tribe).SetActive (false);
				gameObject.FindChild ("flying" + tribe).SetActive (true);
				drowning = true;
			}
			else {
				cliffFallChance += 0.05f;
				BounceOffBlock(block);
			}
			break;
		case Block.BlockType.rock:
		case Block.BlockType.spawner:
		case Block.BlockType.forrest:
		case Block.BlockType.jungle:
		case Block.BlockType.hut:
			BounceOffBlock( block );
			break;
		case Block.BlockType.skull:
			murderous = true;
			BounceOffBlock(block);
			break;
		case Block.BlockType.flowerblue:
		case Block.BlockType.flowerred:
		case Block.BlockType.sunflower:
			murderous = false;
			break;
		}
	}

	void FallenIntoWater() { 
		gameObject.FindChild ("flying" + tribe).SetActive (false);
		gameObject.FindChild ("dying" + tribe).SetActive (true);
		Delays.Invoke (Die, 2);
	}

	void BounceOffBlock(Block block) {
		// Steps back by one frame's move to leave the overlap before turning.
		transform.localPosition = transform.localPosition - walkSpeed * walkDir * Time.deltaTime * (murderous ? murderousWalkMultiplier : 1);
		Vector2 diff = (Vector2)block.block.transform.localPosition + Game.halfBlock - (Vector2)transform.localPosition;
		// A mostly horizontal offset to the block centre reverses x and gives y a random value in
		// -22..22; normalizing then yields a randomly angled rebound.
		if (Mathf.Abs(diff.x) > Mathf.Abs(diff.y)){
			walkDir.x = -walkDir.x;
			walkDir.y = Maths.RandomFloat (-22, 22);
		}
		else {
			walkDir.x = Maths.RandomFloat (-22, 22);
			walkDir.y = -diff.y;
		}
		walkDir.Normalize ();
	} 

	void Die() {
		Destroy (gameObject);
	}

	void OnDestroy() {
		// Cancels a pending Die so it never runs on a destroyed object.
		Delays.Forget (Die);
	}
}
