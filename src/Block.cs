/*
 * One cell of the level grid: it holds the tile type, the scene object that draws it, and a health
 * value that drains while the tile decays. SetTile swaps the scene object for a new instance of
 * the prefab at "blocks/<type>" in Resources, restores the kept sorting order and applies that
 * type's rules. Each Process call drains one point, switches to the decay look below half health
 * and collapses the tile at zero. Collapse shows the collapse child on earth, and Collapsed later
 * turns the cell into water. The static tribeIdx is shared by every block.
 */
using UnityEngine;

using com.draritec.lib;

public class Block {
	public GameObject block;
	public BlockType tile = BlockType.unknown;
	public int x, y;
	public int tribe;
	public int health;
	public bool decaying;
	public bool healthy;
	public bool collapsing;
	public bool collapsible;
	public int maxHealth;
	/// <summary>
	/// Order last given to SetSortingOrder, kept so SetTile can apply it again to the replacement
	/// object.
	/// </summary>
	int order;
	static int tribeIdx = 0;
	
	public enum BlockType {
		unknown,
		ocean, water, earth, rock, spawner, flowerblue, flowerred, forrest, jungle, sand, skull, sunflower, hut
	}
	
	public Block() {
		ResetBlock();
	}
	
	/// <summary>
	/// Defaults every tile gets before SetTile applies its type's overrides: health 20 of 20,
	/// healthy look, decaying and collapsible.
	/// </summary>
	void ResetBlock() {
		maxHealth = 20;
		health = maxHealth;
		healthy = true;
		decaying = true;
		collapsible = true;
		collapsing = false;
	}

	/// <summary>
	/// One decay tick. With maxHealth 20, the eleventh call leaves health at 9, below 20 / 2 = 10,
	/// so the decay look appears; the twentieth call reaches 0 and collapses the tile. Types with
	/// decaying false, and tiles mid-collapse, are left as they are.
	/// </summary>
	public void Process() {
		if (collapsing)
			return;
		if (decaying) {
			health--;
			if (healthy && health < maxHealth / 2)
				SetHealthy(false);
			if (health <= 0)
				Collapse();
		}
	}

	/// <summary>
	/// The healthy field changes even when the healthy or decay child is missing; only the visible
	/// swap is skipped then.
	/// </summary>
	public void SetHealthy(bool healthy) {
		if (collapsing)
			return;
		this.healthy = healthy;
		GameObject o = block.FindChild("healthy", true);
		GameObject d = block.FindChild("decay", true);
		if (o == null) {
			return;
		}
		if (d == null) {
			return;			
		}
		o.SetActive(healthy);
		d.SetActive(!healthy);
	}
	
	public void Collapse() {
		if (collapsing)
			return;
		if (!collapsible)
			return;
		SetTile(BlockType.earth);
		// Set after SetTile, whose reset would clear it.
		collapsing = true;
		block.FindChild("healthy").SetActive(false);
		block.FindChild("decay").SetActive(false);
		block.FindChild("collapse").SetActive(true);
		// Collapsed is handed to Delays here; Destroy passes the same method to Delays.Forget when
		// the scene is left.
		Delays.Invoke(Collapsed, 1f);
	}
	
	/// <summary>
	/// Clearing collapsing first lets SetTile, ticks and combines act on the cell again once it is
	/// water.
	/// </summary>
	void Collapsed() {
		collapsing = false;
		SetTile(BlockType.water);
	}
	
	public void SetSortingOrder(int order) {
		this.order = order;
		// Root and child SpriteRenderers all get the same order, so the tile stacks as one against
		// its neighbours.
		foreach(GameObject o in block.AllChildren()) {
			SpriteRenderer r = o.GetComponent<SpriteRenderer>();
			if (r != null)
				r.sortingOrder = order;
		}
		SpriteRenderer r2 = block.GetComponent<SpriteRenderer>();
		if (r2 != null)
			r2.sortingOrder = order;
	}
	
	public void SetTile(BlockType tile) {
		// Read before the object is replaced: the tribe set on its Spawner, and whether the tile is
		// only rebuilt as itself (a combine with no rule).
		Spawner oldSpawner = block.GetComponent<Spawner>();
		int oldTribe = oldSpawner != null ? oldSpawner.tribe : tribe;
		bool rebuilt = this.tile == tile;
		// This reset sets healthy to true, so SetHealthy below shows the healthy child on the new
		// object; the second reset then gives the switch clean defaults.
		ResetBlock();
		this.tile = tile;
		GameObject newBlock = GameObject.Instantiate(Resources.Load("blocks/" + tile.ToString())) as GameObject;
		// The new object takes the old one's parent and local position, so it lands in the same
		// cell.
		newBlock.transform.SetParent(block.transform.parent, false);
		newBlock.transform.localPosition = block.transform.localPosition;
		GameObject.DestroyImmediate(block);
		block = newBlock;
		SetHealthy(healthy);
		SetSortingOrder(order);
		RandomiseAnimTiming();
		ResetBlock();
		
		switch (tile) {
		case BlockType.earth:
			break;
		case BlockType.rock:
			decaying = false;
			collapsible = false;
			break;
		case BlockType.water:
			collapsible = false;
			break;
		case BlockType.spawner:
			// Static, so spawners get tribes 0,1,2,3,0… in the order they are set, carrying over
			// between game scenes; a rebuilt spawner keeps its tribe.
			if (!rebuilt) {
				tribe = tribeIdx;
				tribeIdx = (tribeIdx + 1) % 4;
			}
			// The spawner prefab's Spawner component receives the tribe and a reference back to
			// this block.
			block.GetComponent<Spawner>().tribe = tribe;
			block.GetComponent<Spawner>().spawner = this;
			decaying = false;
			collapsible = false;
			break;
		case BlockType.flowerblue:
			maxHealth = 15;
			break;
		case BlockType.flowerred:
			maxHealth = 15;
			break;
		case BlockType.sunflower:
			maxHealth = 15;
			break;
		case BlockType.forrest:
			collapsible = false;
			decaying = false;
			break;
		case BlockType.hut:
			// A hut keeps the tribe set on the Spawner it replaces and doesn't advance tribeIdx.
			tribe = oldTribe;
			block.GetComponent<Spawner>().tribe = tribe;
			block.GetComponent<Spawner>().spawner = this;
			// Each hut gets its own spawn interval between 10 and 13.
			block.GetComponent<Spawner>().spawnEvery = Maths.RandomFloat(10f, 13f);
			decaying = false;
			collapsible = false;
			break;
		case BlockType.jungle:
			maxHealth = 30;
			break;
		case BlockType.sand:
			maxHealth = 10;
			break;
		case BlockType.skull:
			decaying = false;
			collapsible = false;
			break;
		// ocean and unknown land here; they only log and keep the ResetBlock defaults.
		default:
			DevPanel.Log("Block.SetTile: Unhandled tile " + tile.ToString());
			break;
		}
	}
	
	/// <summary>
	/// Restarts each Animator's current layer-0 state at a random normalised time from 0 to 1, so
	/// tiles of one type don't animate in step.
	/// </summary>
	public void RandomiseAnimTiming() {
		foreach (GameObject o in block.AllChildren()) {
			Animator a = o.GetComponent<Animator>();
			if (a != null)
				a.Play(a.GetCurrentAnimatorStateInfo(0).nameHash, -1, Maths.RandomFloat(0f, 1f));
		}
		Animator a2 = block.GetComponent<Animator>();
		if (a2 != null)
			a2.Play(a2.GetCurrentAnimatorStateInfo(0).nameHash, -1, Maths.RandomFloat(0f, 1f));
	}
	
	/// <summary>
	/// Refills health and restores the healthy look, restarting the decay countdown.
	/// </summary>
	public void TouchedBy(Person person) {
		health = maxHealth;
		if (!healthy)
			SetHealthy(true);
	}

	public int sortingLayer { get { return GetSortingLayer(tile.ToString()); } }

	/// <summary>
	/// Returns a layer index from LayerMask.NameToLayer: Water for "ocean" and "water", Ground for
	/// every other name, listed or not.
	/// </summary>
	static public int GetSortingLayer(string tileName) {
		switch (tileName) {
		case "ocean":
		case "water":
			return LayerMask.NameToLayer("Water");
		case "earth":
			return LayerMask.NameToLayer("Ground");
		case "rock":
			return LayerMask.NameToLayer("Ground");
		case "spawner":
			return LayerMask.NameToLayer("Ground");
		}
		return LayerMask.NameToLayer("Ground");
	}

	public void Destroy() {
		Delays.Forget(Collapsed);
	}
}
