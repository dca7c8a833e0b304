/*
 * Drives the game scene: Start turns each child of Level into a cell of a 32 by 20 Block grid,
 * placed by its local position, then sets sorting order and starts the ProcessBlocks loop that
 * ticks every block once per round. Update follows each finger by its fingerID: a touch that
 * begins on a healthy tile shows a cursor that can be dragged at most one cell along one axis. A
 * full drag or a release hands the start and end blocks to CombineBlocks, which picks new types
 * for both from the pair and rebuilds them. OnQuit stops the loop and pending collapses, then
 * loads Intro.
 */
using System;

using UnityEngine;

using com.draritec.lib;

public class Game : MonoBehaviour {

	public const int width = 32;
	public const int height = 20;
	/// <summary>
	/// Cell size in level units: a child at local x 66 maps to column 66 / 22 = 3.
	/// </summary>
	public const int blockWidth = 22;

	static public Game inst;

	/// <summary>
	/// Equals (11, -11): half a block right and half a block down.
	/// </summary>
	static public Vector2 halfBlock = 11f * (Vector2.right - Vector2.up);		// Half Blocks are isometric :-)

	public Block[,] blocks;
	public GameObject level;
	public GameObject overlay;
	/// <summary>
	/// Indexed by touch fingerID, so ids must stay below the 10 slots made in Start; each slot
	/// holds one finger's dragged block, cursor and drag start.
	/// </summary>
	Block[] touchBlocks;
	GameObject[] touchCursors;
	Vector2[] touchStart;			// Touch start position in level coordinate space

	void Start () {
		Events.Send("transition_post_scene_change");
		Sounds.Play("game");

		inst = this;

		level = gameObject.FindChild("Level");		// Local physics object with blocks as children
		overlay = gameObject.FindChild("Overlay");

		// Nuke misc objects. Level can then just be one loop
		Destroy(gameObject.FindChild("Misc"));

		// Touch control initialisation
		touchBlocks = new Block[10];
		touchCursors = new GameObject[10];
		touchStart = new Vector2[10];
	
		// Array of blocks for easy iteration
		blocks = new Block[width,height];
	
		for (int y = 0; y < height; ++y) {
			for (int x = 0; x < width; ++x) {
				blocks[x,y] = new Block();
				blocks[x,y].tile = Block.BlockType.unknown;
			}
		}

		// Link all blocks to their logic handlers
		foreach (GameObject o in level.Children()) {
			switch(o.name) {
			case "person":		// Don't care about this
				break;
			default:
				// The cast truncates: local (50, 30) gives cell (2, 1). Positions must map inside
				// 0..31 by 0..19 or the array index throws.
				int x = (int)(o.transform.localPosition.x / blockWidth);
				int y = (int)(o.transform.localPosition.y / blockWidth);
				Block b = blocks[x,y];
				// When two objects land in one cell, an existing water tile gives way to the
				// newcomer; otherwise the newcomer is destroyed and the break leaves the outer
				// switch, skipping the rest.
				if (b.block != null) {
					if (b.tile == Block.BlockType.water)
						Destroy(b.block);
					else {
						Destroy(o);
						break;
					}
				}
				b.x = x;
				b.y = y;
				b.block = o;
				// SetTile replaces o with a fresh prefab instance at the same spot; an unmatched
				// name only logs, leaving o in place with tile unknown.
				switch(o.name) {
				case "earth":
					b.SetTile(Block.BlockType.earth);
					break;
				case "rock":
					b.SetTile(Block.BlockType.rock);
					break;
				case "water":
					b.SetTile(Block.BlockType.water);
					break;
				case "spawner":
					b.SetTile(Block.BlockType.spawner);
					break;
				case "flowerblue":
					b.SetTile(Block.BlockType.flowerblue);
					break;
				case "flowerred":
					b.SetTile(Block.BlockType.flowerred);
					break;
				case "sunflower":
					b.SetTile(Block.BlockType.sunflower);
					break;
				case "forrest":
					b.SetTile(Block.BlockType.forrest);
					break;
				case "hut":
					b.SetTile(Block.BlockType.hut);
					break;
				case "jungle":
					b.SetTile(Block.BlockType.jungle);
					break;
				case "sand":
					b.SetTile(Block.BlockType.sand);
					break;
				case "skull":
					b.SetTile(Block.BlockType.skull);
					break;
				default:
					DevPanel.Log("Unhandled tile " + o.name + " at " + x + "," + y);
					break;
				}
				b.RandomiseAnimTiming();
				break;
			}
		}
		
		// Ordering needs every cell's object in place; the first ProcessBlocks call is then
		// scheduled with a 1.0 delay.
		OrderBlocks();
		Delays.Invoke(ProcessBlocks, 1.0f);
		Events.Listen("events_ui_back", OnQuit, false);
	}

	public Block BlockAtTile(GameObject tile) {
		int x = (int)(tile.transform.localPosition.x / blockWidth);
		int y = (int)(tile.transform.localPosition.y / blockWidth);
		return blocks[x,y];
	}

	/// <summary>
	/// Returns the block of the first collider under the point that is on the Tile layer, or null
	/// when there is none.
	/// </summary>
	public Block BlockAtScreenPos(Vector3 screenPos) {
		// Find the block or spawner this Drag is over
		Vector2 point = Camera.main.ScreenToWorldPoint(screenPos);
		Collider2D[] overlaps = Physics2D.OverlapPointAll(point);
		foreach (Collider2D overlap in overlaps) {
			if (overlap.gameObject.layer != LayerMask.NameToLayer("Tile"))
				continue;
			return BlockAtTile(overlap.gameObject);
		}
		return null;
	}

	public Vector2 ScreenPosToLocal(Vector3 screenPos) {
		Vector2 point = Camera.main.ScreenToWorldPoint(screenPos);
		return level.transform.InverseTransformPoint(point);
	}

	void Update() {
		foreach (TouchClone touch in Touches.touches) {
			if (touch.phase == TouchPhase.Began) {
				Block currentBlock = BlockAtScreenPos(touch.position);
				if (currentBlock == null)
					continue;
				if (!currentBlock.healthy)		// Only start dragging blocks that are green
					continue;
				touchBlocks[touch.fingerID] = currentBlock;
				GameObject cursor = Instantiate(Resources.Load("sprites/cursor")) as GameObject;
				cursor.transform.SetParent(overlay.transform, false);
				cursor.transform.localPosition = currentBlock.block.transform.localPosition;
				touchCursors[touch.fingerID] = cursor;
				touchStart[touch.fingerID] = ScreenPosToLocal(touch.position);
			}
			if (touch.phase == TouchPhase.Moved) {
				Block currentBlock = touchBlocks[touch.fingerID];
				GameObject cursor = touchCursors[touch.fingerID];
				if (currentBlock == null)
					continue;
				if (cursor == null)
					continue;
				// Vector to where user has moved the touch since the drag started, in level (local) space
				Vector2 delta = ScreenPosToLocal(touch.position) - touchStart[touch.fingerID];
				// Constrain to horizontal or vertical axis
				if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
					delta.y = 0f;
				else
					delta.x = 0f;
				// Constrain drag cursor to this connected block
				delta = Vector2.ClampMagnitude(delta, blockWidth);
				// Example: a delta of (30, 8) is axis-locked to (30, 0) and clamped to (22, 0), so
				// the cursor sits exactly one cell right and the combine below fires.
				cursor.transform.localPosition = (Vector2)currentBlock.block.transform.localPosition + delta;
				// If fully dragged, combine
				if (Mathf.Approximately(delta.magnitude, blockWidth)) {
					// Moving the touch onto the cursor's Centre child makes ReleaseDrag pick the
					// neighbouring cell, not the tile under the finger. ReleaseDrag clears this
					// finger's slots, so later Moved and Ended phases for it combine nothing.
					touch.position = Camera.main.WorldToScreenPoint(cursor.FindChild("Centre").transform.position);
					ReleaseDrag(touch);
				}
			}
			// A drag released short of a full cell combines with whatever tile lies under the
			// finger at release.
			if (touch.phase == TouchPhase.Ended)
				ReleaseDrag(touch);
		}
	}
		
	/// <summary>
	/// Ticks every cell once, then reschedules itself with a 1.0 delay; OnQuit ends the loop with
	/// Delays.Forget.
	/// </summary>
	void ProcessBlocks() {
		for (int y = 0; y < height; ++y) {
			for (int x = 0; x < width; ++x) {
				Block block = blocks[x,y];
				block.Process();
			}
		}
		Delays.Invoke(ProcessBlocks, 1.0f);
	}

	/// <summary>
	/// Slots are cleared before combining. Dropping back on the start block ends at source == dest,
	/// and a point with no tile gives a null dest that CombineBlocks ignores.
	/// </summary>
	void ReleaseDrag(TouchClone touch) {
		if (touch == null)
			return;
		Block source = touchBlocks[touch.fingerID];
		Block dest = BlockAtScreenPos(touch.position);
		GameObject.Destroy(touchCursors[touch.fingerID]);
		touchCursors[touch.fingerID] = null;
		touchBlocks[touch.fingerID] = null;
		if (source == dest)
			return;
		CombineBlocks(source, dest);
	}
	
	/// <summary>
	/// Cell (x, y) gets order -(y * 32 + x): (0, 0) gets 0, (1, 0) gets -1 and (31, 19) gets -639,
	/// so higher rows and cells further right draw behind.
	/// </summary>
	void OrderBlocks() {
		int order = 0;
		for (int y = 0; y < height; ++y) {
			for (int x = 0; x < width; ++x) {
				blocks[x,y].SetSortingOrder(order--);
			}
		}
	}
	
	/// <summary>
	/// blockA is the dragged tile and blockB the target; the switch is on A's type, then each if
	/// tests B's. B's type is never changed inside, so at most one if matches. A pair without a
	/// rule keeps both types, yet SetTile still rebuilds both and refills their health.
	/// </summary>
	void CombineBlocks(Block blockA, Block blockB) {
		if (blockA == null)
			return;
		if (blockB == null)
			return;
		
		// SetTile would clear the collapsing flag while the Collapsed call is still pending, so
		// tiles mid-collapse are not combined.
		if (blockA.collapsing)
			return;
		if (blockB.collapsing)
			return;
		
		Block.BlockType destA = blockA.tile;
		Block.BlockType destB = blockB.tile;
		// Each tile's new healthy state starts as its current one; false makes the result show decay.
		bool destAhealthy = blockA.healthy;
		bool destBhealthy = blockB.healthy;
		
		switch (blockA.tile) {
		case Block.BlockType.earth:
			if (blockB.tile == Block.BlockType.water) {
				destB = Block.BlockType.earth;
				destAhealthy = destBhealthy = false;
			}
			if (blockB.tile == Block.BlockType.earth) {
				destA = Block.BlockType.sand;
				destAhealthy = false;
				// Earth on earth: A becomes decayed sand; B becomes a red or blue flower when
				// RandomChance(0.8f) passes, split by RandomChance(0.45f), else a sunflower.
				destB = Maths.RandomChance(0.8f) ? (Maths.RandomChance(0.45f) ? Block.BlockType.flowerred : Block.BlockType.flowerblue) : Block.BlockType.sunflower;
			}
			if (blockB.tile == Block.BlockType.sand) {
				destA = Block.BlockType.earth;
				destAhealthy = false;
				destB = Block.BlockType.earth;
				destBhealthy = false;
			}
			break;
			
		case Block.BlockType.water:
			if (blockB.tile == Block.BlockType.earth) {
				destB = Block.BlockType.water;
			}
			if (blockB.tile == Block.BlockType.sand) {
				destB = Block.BlockType.water;
			}
			break;
			
		case Block.BlockType.ocean:
			break;
			
		case Block.BlockType.rock:
			if (blockB.tile == Block.BlockType.rock) {
				destA = Block.BlockType.sand;
				destB = Block.BlockType.skull;
			}
			break;

		case Block.BlockType.spawner:
			break;
			
		case Block.BlockType.flowerblue:
			if (blockB.tile == Block.BlockType.flowerred) {
				destA = Block.BlockType.sand;
				destB = Block.BlockType.sunflower;
			}
			if (blockB.tile == Block.BlockType.flowerblue) {
				destA = Block.BlockType.sand;
				destB = Block.BlockType.jungle;
			}
			break;
			
		case Block.BlockType.flowerred:
			if (blockB.tile == Block.BlockType.flowerblue) {
				destA = Block.BlockType.sand;
				destB = Block.BlockType.sunflower;
			}
			if (blockB.tile == Block.BlockType.flowerred) {
				destA = Block.BlockType.sand;
				destB = Block.BlockType.jungle;
			}
			break;
			
		case Block.BlockType.sunflower:
			if (blockB.tile == Block.BlockType.skull) {
				destA =  Block.BlockType.sand;
				destB =  Block.BlockType.sand;
			}
			break;
			
		case Block.BlockType.forrest:
			if (blockB.tile == Block.BlockType.jungle) {
				destB = Block.BlockType.forrest;
			}
			break;
			
		case Block.BlockType.hut:
			break;
			
		case Block.BlockType.jungle:
			if (blockB.tile == Block.BlockType.forrest) {
				destB = Block.BlockType.jungle;
			}
			break;
			
		case Block.BlockType.sand:
			if (blockB.tile == Block.BlockType.earth) {
				destA = Block.BlockType.water;
				destB = Block.BlockType.rock;
			}
			if (blockB.tile == Block.BlockType.sand) {
				destA = Block.BlockType.water;
				destB = Block.BlockType.earth;
				destBhealthy = false;
			}
			if (blockB.tile == Block.BlockType.water) {
				destB = Block.BlockType.sand;
				destBhealthy = false;
			}
			break;
			
		case Block.BlockType.skull:
			if (blockB.tile == Block.BlockType.rock) {
				destB = Block.BlockType.skull;
			}
			if (blockB.tile == Block.BlockType.forrest) {
				destB = Block.BlockType.skull;
			}
			if (blockB.tile == Block.BlockType.jungle) {
				destB = Block.BlockType.skull;
			}
			break;

		default:
			DevPanel.Log("CombineBlocks: Unhandled block " + blockA.tile.ToString());
			break;
		}
		
		// SetTile leaves healthy true, so the SetHealthy calls after it apply the decay choices
		// made above.
		blockA.SetTile(destA);
		blockB.SetTile(destB);
		blockA.SetHealthy(destAhealthy);
		blockB.SetHealthy(destBhealthy);
	}

	/// <summary>
	/// Clears every block's pending Collapsed and the ProcessBlocks loop before loading Intro, so
	/// no scheduled call reaches blocks of the scene being left.
	/// </summary>
	void OnQuit() {
		for (int y = 0; y < height; ++y) {
			for (int x = 0; x < width; ++x) {
				blocks[x,y].Destroy();
			}
		}
		Sounds.StopAllMusic();
		Delays.Forget(ProcessBlocks);
		Events.Forget("events_ui_back", OnQuit);
		Events.Send("transition_pre_scene_change");
		Application.LoadLevel("Intro");
	}
}
