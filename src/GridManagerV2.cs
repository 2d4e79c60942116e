/*
 * Keeps the island's building grid: small cells (CellV2) in Grid, larger blocks (BigCellV2) in
 * BigGrid, and which cells are free, border or occupied. GameManager.OnLoad runs LoadGrid, which
 * fills both lists from the save or from bundled text. GameManager.OnInitialized then runs
 * Initialize, which spawns the island visuals, the border modules, the placement mesh and the
 * free-cell list. A world position is mapped to a cell by raycasting down onto that mesh, where
 * each cell owns two consecutive triangles in Grid order. So the mesh must be rebuilt from Grid
 * whenever cells are added. Extension mode spawns buttons on open sides; a click opens a popup
 * whose callbacks add cells or blocks and then call MaintainExtendingIsland.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

public class GridManagerV2 : MonoBehaviour
{
	//delegates
	public delegate void GridDelegate();

	//events
	public static GridDelegate OnGridLoaded;

	/// <summary>
	/// Number of big cells beyond the first four, set by SetExtensionLevel; for example 6 big cells
	/// gives 2. It is passed to the extension popup.
	/// </summary>
	public static int extensionLevel = 0;
	/// <summary>
	/// Big cells keyed by their (x, z) position, used by GenerateBigCell to find neighbours one
	/// block width away. Keys must match exactly as floats, so blocks only link when their
	/// positions lie on the same CellSize * CellsPerBigCellRow lattice.
	/// </summary>
	public Dictionary<Vector2, BigCellV2> BigCellReference;

	public LayerMask BuildingLayer;

	//Reference for grid indexing eg. {0,0} == Grid[0];{1,0} == Grid[1]...
	public Dictionary<Vector2, CellV2> CellReference;
	public int CellSides;
	/// <summary>
	/// Distance between neighbouring cell centres and side length of each placement quad; every
	/// neighbour offset and box size here is a multiple of it.
	/// </summary>
	public float CellSize;
	/// <summary>
	/// Cells along one side of a big cell; AddCellBlock adds this number squared, and one block
	/// width is CellSize times this.
	/// </summary>
	public int CellsPerBigCellRow;

	/// <summary>
	/// Set to extendIsland by EnableExtendIslandModus and back to free by EndExtensionModus.
	/// </summary>
	public GridManagerState CurrentGridManagerState = GridManagerState.free;

	/// <summary>
	/// Both the placement mesh and the extension buttons are hit through this mask, so raycasts
	/// tell them apart by the "extensionButton" tag.
	/// </summary>
	public LayerMask GridLayer;

	public int GridSizeX;
	public int GridSizeZ;

	public BaseBuilding SelectedBuilding;
	public Vector3 WorldAnchor;
	private GameObject baseIsland;

	/// <summary>
	/// Filled by GenerateBorderReferences: maps the 5-bit neighbour mask built in GenerateBorders
	/// to a child offset inside one side's group of border modules.
	/// </summary>
	private Dictionary<byte, int> borderReferences;
	/// <summary>
	/// Cells with at least one missing neighbour; AddCell appends every new cell here, and
	/// CleanOutBorderCellList drops those whose eight neighbours all exist. GetIslandExtends reads
	/// only this list.
	/// </summary>
	private List<CellV2> borderCells = new List<CellV2>();

	/// <summary>
	/// Result of the last CheckCells run, returned again by ValidMove while the probe stays over
	/// the cell in lastCellIndex.
	/// </summary>
	private bool lastMoveValid = false;
	private Color32 baseColor = new Color32(220, 220, 220, 255);
	/// <summary>
	/// Per-vertex colours, six entries per cell, replaced by ColorPlacementMesh with an array sized
	/// to the mesh's current vertex count.
	/// </summary>
	private Color32[] colors;

	public static GridManagerV2 Instance { get; set; }

	public List<BigCellV2> BigGrid { get; set; }

	public List<CellV2> Grid { get; set; }

	private CellV2 currentCell;


	private GameObject extensionArrow;
	private List<GameObject> extensionButtons;
	private static List<GameObject> debugObjects = new List<GameObject>();

	private bool gotBuilding = false;

	private RaycastHit hit;

	private GameObject islandModule;
	/// <summary>
	/// Index of the cell ValidMove last evaluated; -1 forces the next ValidMove call to run
	/// CheckCells again.
	/// </summary>
	private int lastCellIndex = 0;

	/// <summary>
	/// Cells open for placement; their order decides which spot FindFreeSpace and
	/// GetFreeCellPosition pick first.
	/// </summary>
	private List<CellV2> freeCells;
	private Mesh mesh;
	private MeshCollider meshCollider;
	private MeshRenderer meshR;
	private Ray mouseRay;

	private Color32 invisible = new Color32(0, 0, 0, 0);
	private Color32 red = new Color32(220, 0, 0, 200);

	/// <summary>
	/// Holds {minX - 50, maxX + 50, minZ, maxZ + 100} of the border cells, written by
	/// GetIslandExtends.
	/// </summary>
	private float[] islandExtends = new float[4];

	/// <summary>
	/// Returns the array itself, not a copy, so callers see later updates made by GetIslandExtends.
	/// </summary>
	public static float[] IslandExtends => Instance.islandExtends;

	#region IslandExtend Logic

	/// <summary>
	/// Takes the bounding box of borderCells only; interior cells cannot lie outside it. Example:
	/// border x from 0 to 90 and z from 0 to 60 gives {-50, 140, 0, 160}. If borderCells is empty,
	/// the ±10000 seeds pass through unchanged.
	/// </summary>
	private void GetIslandExtends()
	{
		float minX = 10000;
		float minZ = 10000;
		float maxX = -10000;
		float maxZ = -10000;
		for (int i = 0; i < borderCells.Count; i++)
		{
			CellV2 tempCell = borderCells[i];

			if (tempCell.position.x < minX)
				minX = tempCell.position.x;
			if (tempCell.position.z < minZ)
				minZ = tempCell.position.z;
			if (tempCell.position.x > maxX)
				maxX = tempCell.position.x;
			if (tempCell.position.z > maxZ)
				maxZ = tempCell.position.z;
		}

		islandExtends[0] = minX - 50;
		islandExtends[1] = maxX + 50;
		islandExtends[2] = minZ;
		islandExtends[3] = maxZ + 100;
	}

	#endregion

	/// <summary>
	/// Uses viewportCells as last filled by GetViewportFreeCells (via FindFreeSpace), then any free
	/// cell. The y of -10000 marks that nothing is free.
	/// </summary>
	public Vector3 GetFreeCellPosition()
	{
		if (viewportCells.Count > 0)
			return viewportCells[0].position;
		else if (freeCells.Count > 0)
			return freeCells[0].position;
		else
			return new Vector3(0, -10000, 0);
	}

	/// <summary>
	/// The new cell's index equals its position in Grid, which GetCellThroughTriangleIndex relies
	/// on when it turns a triangle index into a Grid index.
	/// </summary>
	public CellV2 AddCell(Vector3 spawnPoint)
	{
		Grid.Add(new CellV2());

		Grid[Grid.Count - 1].position = spawnPoint;
		Grid[Grid.Count - 1].index = Grid.Count - 1;

		borderCells.Add(Grid[Grid.Count - 1]);
		freeCells.Add(Grid[Grid.Count - 1]);

		// The neighbours start as zeros, not -1, until AssignNeighbors runs on borderCells
		// (through MaintainExtendingIsland). Until then the cell also has no triangles in the
		// placement mesh.
		Grid[Grid.Count - 1].neighbors = new int[8];

		return Grid[Grid.Count - 1];
	}

	private void SetExtensionLevel()
	{
		extensionLevel = BigGrid.Count - 4;
	}

	/// <summary>
	/// Adds a square of cellsInARow × cellsInARow cells: j steps along x and i steps along z, with
	/// signs chosen by the side code. Example: code 0, 10 cells, CellSize 10: x runs from start to
	/// start + 90 and z from start down to start - 90. The mesh and neighbours are not rebuilt
	/// here.
	/// </summary>
	public void AddCellBlock(Vector3 startPosition, int topRightBottomLeft, int cellsInARow)
	{
		for (int j = 0; j < cellsInARow; j++)
		for (int i = 0; i < cellsInARow; i++)
		{
			if (topRightBottomLeft == 0)
				AddCell(startPosition + new Vector3(CellSize * j, 0, -CellSize * i));
			else if (topRightBottomLeft == 1)
				AddCell(startPosition + new Vector3(CellSize * j, 0, CellSize * i));
			else if (topRightBottomLeft == 2)
				AddCell(startPosition + new Vector3(-CellSize * j, 0, CellSize * i));
			else if (topRightBottomLeft == 3)
				AddCell(startPosition + new Vector3(-CellSize * j, 0, -CellSize * i));
		}

		SoundManager.PlayUISound("extend");
	}

	/// <summary>
	/// Replaces the colors field with a fresh array sized to the mesh, so call it again after the
	/// mesh gains vertices before indexing colors per cell.
	/// </summary>
	public void ColorPlacementMesh(Mesh mesh, Color32 color)
	{
		int numVert = mesh.vertexCount;
		colors = new Color32[numVert]; // vertices colours

		for (int i = 0; i < numVert; i++)
			colors[i] = color;

		mesh.colors32 = colors;
	}

	public void DestroyExtensionButtons()
	{
		foreach (var go in extensionButtons) Destroy(go);

		extensionButtons.Clear();
	}

	/// <summary>
	/// Removing before adding keeps ExtendIsland subscribed once, even if extension mode is entered
	/// twice. Nothing happens while the tutorial runs.
	/// </summary>
	public void EnableExtendIslandModus()
	{
		if (TutorialManager.tutorialRunning) return;

		InputManager.Release -= ExtendIsland;
		InputManager.Release += ExtendIsland;
		CurrentGridManagerState = GridManagerState.extendIsland;
		SpawnExtensionButtons();
	}

	public void EndExtensionModus()
	{
		InputManager.Release -= ExtendIsland;
		DestroyExtensionButtons();
		CurrentGridManagerState = GridManagerState.free;
	}

	/// <summary>
	/// Acts only when the click ray hits an extension button, the camera is not moving and no
	/// building is picked up. The button's Orientation 0..3 stands for the +X, +Z, -X, -Z side of
	/// its parent big cell. Each branch hands the popup five callbacks: add a cell block, add a big
	/// cell with its module, rebuild the grid data, remove that side's border, count the
	/// achievement. Which of them run is up to UpgradeIslandPopUp.
	/// </summary>
	public void ExtendIsland(Vector3 mousePosition)
	{
		mouseRay = Camera.main.ScreenPointToRay(mousePosition);

		if (Physics.Raycast(mouseRay, out hit, 1000, GridLayer)
		    && hit.collider.tag == "extensionButton"
		    && !CameraManager.IsInAction
		    && (BuildingManager.Instance.PickedUpBuilding == null))
		{
			//get Information on clicked extension button
			ExtensionButtonHelper tempBehaviour = hit.collider.GetComponent<ExtensionButtonHelper>();
			BigCellV2 tempCell = tempBehaviour.parentCell;

			if (tempBehaviour.Orientation == 0)
			{
				// +X side: the cell block starts one cell east of the +X+Z corner cell and grows
				// along -Z. The new big cell sits one block width east.
				WindowManager
					.OpenWindow<UpgradeIslandPopUp>(true, false, true, false, false, true)
					.SetExtendIslandPopUp(
						extensionLevel, delegate
						{
							//Button 1: Extend with 5x5 cells
							AddCellBlock(tempCell.ReferencePositions[0] + new Vector3(CellSize, 0, 0), 0,
								CellsPerBigCellRow);
						}, delegate
						{
							//Button 2: expand mainIsland with one 10x10 piece
							SpawnExtensionModule(GenerateBigCell(tempCell.position +
							                                     new Vector3(CellSize * CellsPerBigCellRow, 0, 0)));
						}, delegate
						{
							MaintainExtendingIsland();
						}, delegate
						{
							Destroy(tempCell.Borders[0]);
						}, delegate
						{
							AchievementManager.CountUpAchievementAndCheckOnFullfillment(AchievementManager.TaskType
								.extendIsland);
						});
			}
			else if (tempBehaviour.Orientation == 1)
			{
				// +Z side: the block starts one cell north of corner 1 (-X+Z) and grows along +X
				// and +Z. The new big cell sits one block width north.
				WindowManager
					.OpenWindow<UpgradeIslandPopUp>(true, false, true, false, false, true)
					.SetExtendIslandPopUp(
						extensionLevel, delegate
						{
							//Button 1: Extend with 5x5 cells
							AddCellBlock(tempCell.ReferencePositions[1] + new Vector3(0, 0, CellSize), 1,
								CellsPerBigCellRow);
						}, delegate
						{
							//Button 2: expand mainIsland with one 10x10 piece
							SpawnExtensionModule(GenerateBigCell(tempCell.position +
							                                     new Vector3(0, 0, CellSize * CellsPerBigCellRow)));
						}, delegate
						{
							MaintainExtendingIsland();
						}, delegate
						{
							Destroy(tempCell.Borders[1]);
						}, delegate
						{
							AchievementManager.CountUpAchievementAndCheckOnFullfillment(AchievementManager.TaskType
								.extendIsland);
						});
			}
			else if (tempBehaviour.Orientation == 2)
			{
				// -X side: the block starts one cell west of corner 2 (-X-Z) and grows along -X
				// and +Z.
				WindowManager
					.OpenWindow<UpgradeIslandPopUp>(true, false, true, false, false, true)
					.SetExtendIslandPopUp(
						extensionLevel, delegate
						{
							//Button 1: Extend with 5x5 cells
							AddCellBlock(tempCell.ReferencePositions[2] + new Vector3(-CellSize, 0, 0), 2,
								CellsPerBigCellRow);
						}, delegate
						{
							//Button 2: expand mainIsland with one 10x10 piece
							SpawnExtensionModule(GenerateBigCell(tempCell.position +
							                                     new Vector3(-CellSize * CellsPerBigCellRow, 0, 0)));
						}, delegate
						{
							MaintainExtendingIsland();
						}, delegate
						{
							Destroy(tempCell.Borders[2]);
						}, delegate
						{
							AchievementManager.CountUpAchievementAndCheckOnFullfillment(AchievementManager.TaskType
								.extendIsland);
						});
			}
			else if (tempBehaviour.Orientation == 3)
			{
				// -Z side: the block starts one cell south of corner 3 (+X-Z) and grows along -X
				// and -Z.
				WindowManager
					.OpenWindow<UpgradeIslandPopUp>(true, false, true, false, false, true)
					.SetExtendIslandPopUp(
						extensionLevel, delegate
						{
							//Button 1: Extend with 5x5 cells
							AddCellBlock(tempCell.ReferencePositions[3] + new Vector3(0, 0, -CellSize), 3,
								CellsPerBigCellRow);
						}, delegate
						{
							//Button 2: expand mainIsland with one 10x10 piece
							SpawnExtensionModule(GenerateBigCell(tempCell.position + new Vector3(0, 0,
								-CellSize * CellsPerBigCellRow)));
						}, delegate
						{
							MaintainExtendingIsland();
						}, delegate
						{
							Destroy(tempCell.Borders[3]);
						}, delegate
						{
							AchievementManager.CountUpAchievementAndCheckOnFullfillment(AchievementManager.TaskType
								.extendIsland);
						});
			}
		}
	}

	#region find FreeSpace methods

	/// <summary>
	/// Reused buffer filled by GetViewportFreeCells and read by GetFreeCellPosition and
	/// DebugCellCount.
	/// </summary>
	List<CellV2> viewportCells = new List<CellV2>();

	/// <summary>
	/// Viewport x and y run from 0 to 1 across the screen, and z is the distance in front of the
	/// camera. The test keeps free cells in the central 60% of the screen that lie more than 0.2
	/// units ahead.
	/// </summary>
	private List<CellV2> GetViewportFreeCells()
	{
		viewportCells.Clear();

		for (int i = 0; i < freeCells.Count; i++)
		{
			Vector3 p = Camera.main.WorldToViewportPoint(freeCells[i].position);
			if (p.z > 0.2f && p.x > 0.2f && p.x < 0.8f && p.y > 0.2f && p.y < 0.8f)
			{
				viewportCells.Add(freeCells[i]);
			}
		}

		return viewportCells;
	}

	/// <summary>
	/// Returns one spot per footprint, indexed: [0] 4×6 cells, [1] 6×4, [2] 3×3 centred on a cell,
	/// [3] 2×2, [4] 2×1 along x, [5] 1×2 along z. Slots left at y -10000 found no room. A box is
	/// free when Physics.OverlapBox finds no BuildingLayer collider. Cells in view are tried before
	/// all free cells. The first cell fitting either large box returns at once and fills slots 2-5
	/// from that cell too.
	/// </summary>
	public Vector3[] FindFreeSpace()
	{
		Vector3[] spawnPoints = new[]
		{
			new Vector3(0, -10000, 0), new Vector3(0, -10000, 0), new Vector3(0, -10000, 0),
			new Vector3(0, -10000, 0), new Vector3(0, -10000, 0), new Vector3(0, -10000, 0)
		};
		bool big = false;
		bool medio = false;
		bool small = false;

		// Half extents in cells, scaled by CellSize and shrunk to 95% so each box stays a little
		// inside its footprint. For example (2, 5, 3) covers 4 × 6 cells at any height up to 10
		// cells.
		Vector3 halfSizeBuildingBig = new Vector3(2, 5, 3) * CellSize * 0.95f;
		Vector3 halfSizeBuildingWideBig = new Vector3(3, 5, 2) * CellSize * 0.95f;
		Vector3 halfSizeBuildingMedio = new Vector3(1.5f, 5, 1.5f) * CellSize * 0.95f;
		Vector3 halfSizeBuildingSmall = new Vector3(1, 5, 1) * CellSize * 0.95f;
		Vector3 halfSizeBuildingVersatile = new Vector3(1, 5, 0.5f) * CellSize * 0.95f;
		Vector3 halfSizeBuildingVersatileRot = new Vector3(0.5f, 5, 1) * CellSize * 0.95f;
		// Half a cell in x and z moves from a cell centre to the corner between four cells, where
		// even-sided footprints are centred.
		Vector3 offset = new Vector3(CellSize / 2, 0, CellSize / 2);

		GetViewportFreeCells();

		if (viewportCells.Count > 0)
		{
			for (int i = 0; i < viewportCells.Count; i++)
			{
				if (Physics.OverlapBox(viewportCells[i].position + offset, halfSizeBuildingBig,
					    Quaternion.identity,
					    BuildingLayer).Length == 0) //check for space for huge buildings first
				{
					spawnPoints[0] = viewportCells[i].position + offset;

					spawnPoints[2] = viewportCells[i].position;
					spawnPoints[3] = viewportCells[i].position + offset;
					spawnPoints[4] = viewportCells[i].position + new Vector3(CellSize / 2, 0, 0);
					spawnPoints[5] = viewportCells[i].position - offset + new Vector3(0, 0, CellSize / 2);

					return spawnPoints;
				}
				else if (Physics.OverlapBox(viewportCells[i].position + offset, halfSizeBuildingWideBig,
					         Quaternion.identity,
					         BuildingLayer).Length == 0)
				{
					spawnPoints[1] = viewportCells[i].position + offset;

					//save backUps
					spawnPoints[2] = viewportCells[i].position;
					spawnPoints[3] = viewportCells[i].position + offset;
					spawnPoints[4] = viewportCells[i].position + new Vector3(CellSize / 2, 0, 0);
					spawnPoints[5] = viewportCells[i].position - offset + new Vector3(0, 0, CellSize / 2);

					return spawnPoints;
				}
				//positions get overwritten by more specific options
				else if (!big && Physics.OverlapBox(viewportCells[i].position, halfSizeBuildingMedio,
					         Quaternion.identity,
					         BuildingLayer).Length == 0) //check for space for medium buildings first
				{
					spawnPoints[2] = viewportCells[i].position;
					spawnPoints[3] = viewportCells[i].position + offset;
					spawnPoints[4] = viewportCells[i].position + new Vector3(CellSize / 2, 0, 0);
					spawnPoints[5] = viewportCells[i].position + new Vector3(0, 0, CellSize / 2);
					big = true;
					medio = true;
					small = true;
				}
				else if (!medio && Physics.OverlapBox(viewportCells[i].position + offset,
					         halfSizeBuildingSmall,
					         Quaternion.identity, BuildingLayer).Length == 0)
				{
					spawnPoints[3] = viewportCells[i].position + offset;
					spawnPoints[4] = viewportCells[i].position + new Vector3(CellSize / 2, 0, 0);
					spawnPoints[5] = viewportCells[i].position + new Vector3(0, 0, CellSize / 2);
					medio = true;
					small = true;
				}
				else if (!small && Physics.OverlapBox(
					         viewportCells[i].position +
					         new Vector3(CellSize / 2, 0, 0), halfSizeBuildingVersatile,
					         Quaternion.identity, BuildingLayer).Length == 0)
				{
					spawnPoints[4] = viewportCells[i].position + new Vector3(CellSize / 2, 0, 0);
				}

				// This check is not part of the else chain, so one cell can fill both slot 4 and
				// slot 5 in the same pass.
				if (!small && Physics.OverlapBox(
					    viewportCells[i].position +
					    new Vector3(0, 0, CellSize / 2), halfSizeBuildingVersatileRot,
					    Quaternion.identity, BuildingLayer).Length == 0)
				{
					spawnPoints[5] = viewportCells[i].position;
				}
			}
		}

		// Runs even when a medium spot was already found in view, so a large spot anywhere on the
		// island can still be returned.
		for (int i = 0; i < freeCells.Count; i++)
		{
			if (Physics.OverlapBox(freeCells[i].position + offset, halfSizeBuildingBig, Quaternion.identity,
				    BuildingLayer).Length == 0) //check for space for huge buildings first
			{
				spawnPoints[0] = freeCells[i].position + offset;

				spawnPoints[2] = freeCells[i].position;
				spawnPoints[3] = freeCells[i].position + offset;
				spawnPoints[4] = freeCells[i].position + new Vector3(CellSize / 2, 0, 0);
				spawnPoints[5] = freeCells[i].position - offset + new Vector3(0, 0, CellSize / 2);

				return spawnPoints;
			}
			else if (Physics.OverlapBox(freeCells[i].position + offset, halfSizeBuildingWideBig,
				         Quaternion.identity,
				         BuildingLayer).Length == 0) //check for space for wide huge buildings
			{
				spawnPoints[1] = freeCells[i].position + offset;

				//save backUps
				spawnPoints[2] = freeCells[i].position;
				spawnPoints[3] = freeCells[i].position + offset;
				spawnPoints[4] = freeCells[i].position + new Vector3(CellSize / 2, 0, 0);
				spawnPoints[5] = freeCells[i].position - offset + new Vector3(0, 0, CellSize / 2);

				return spawnPoints;
			}
			else if (!big && Physics.OverlapBox(freeCells[i].position, halfSizeBuildingMedio, Quaternion.identity,
				         BuildingLayer).Length == 0) //check for space for medium buildings first
			{
				spawnPoints[2] = freeCells[i].position;
				spawnPoints[3] = freeCells[i].position + offset;
				spawnPoints[4] = freeCells[i].position + new Vector3(CellSize / 2, 0, 0);
				spawnPoints[5] = freeCells[i].position + new Vector3(0, 0, CellSize / 2);
				big = true;
				medio = true;
				small = true;
			}
			else if (!medio && Physics.OverlapBox(freeCells[i].position + offset, halfSizeBuildingSmall,
				         Quaternion.identity, BuildingLayer).Length == 0)
			{
				spawnPoints[3] = freeCells[i].position + offset;
				spawnPoints[4] = freeCells[i].position + new Vector3(CellSize / 2, 0, 0);
				spawnPoints[5] = freeCells[i].position + new Vector3(0, 0, CellSize / 2);
				medio = true;
				small = true;
			}
			else if (!small && Physics.OverlapBox(freeCells[i].position + new Vector3(CellSize / 2, 0, 0),
				         halfSizeBuildingVersatile, Quaternion.identity,
				         BuildingLayer).Length == 0)
			{
				spawnPoints[4] = freeCells[i].position + new Vector3(CellSize / 2, 0, 0);
			}

			if (!small && Physics.OverlapBox(freeCells[i].position + new Vector3(0, 0, CellSize / 2),
				    halfSizeBuildingVersatileRot, Quaternion.identity,
				    BuildingLayer).Length == 0)
			{
				spawnPoints[5] = freeCells[i].position;
			}
		}

		return spawnPoints;
	}

	/// <summary>
	/// Adds a big cell and links it both ways with existing big cells through BigCellReference. It
	/// adds no small cells; AddCellBlock does that separately.
	/// </summary>
	public BigCellV2 GenerateBigCell(Vector3 spawnPosition)
	{
		// CellsPerBigCellRow / 2 is integer division. With 10 cells and CellSize 10, offset is 45,
		// the distance from the block centre to each corner cell's centre. With 5 cells it would
		// be 1.5 cells.
		float offset = (CellsPerBigCellRow / 2 - 0.5f) * CellSize;
		//Extension works clockwise by building outside to inside
		BigCellV2 newCell = new BigCellV2();
		newCell.position = spawnPosition;
		newCell.ReferencePositions = new Vector3[4];
		newCell.ReferencePositions[0] = newCell.position + new Vector3(offset, 0, offset);
		newCell.ReferencePositions[1] = newCell.position + new Vector3(-offset, 0, offset);
		newCell.ReferencePositions[2] = newCell.position + new Vector3(-offset, 0, -offset);
		newCell.ReferencePositions[3] = newCell.position + new Vector3(offset, 0, -offset);
		newCell.neighbors = new int[8];
		newCell.Borders = new GameObject[4];

		// Added to BigGrid before the lookups so newCell.index is set when neighbours store it.
		BigGrid.Add(newCell);
		newCell.index = BigGrid.Count - 1;

		BigCellV2 tempBigCell;
		//(from the newCellvantage point!)
		//k1
		if (BigCellReference.TryGetValue(
			new Vector2(newCell.position.x + CellSize * CellsPerBigCellRow, newCell.position.z), out tempBigCell))
		{
			newCell.neighbors[0] = tempBigCell.index;
			tempBigCell.neighbors[4] = newCell.index;
		}
		else
		{
			newCell.neighbors[0] = -1;
		}

		//k2
		if (BigCellReference.TryGetValue(
			new Vector2(newCell.position.x + CellSize * CellsPerBigCellRow,
				newCell.position.z + CellSize * CellsPerBigCellRow), out tempBigCell))
		{
			newCell.neighbors[1] = tempBigCell.index;
			tempBigCell.neighbors[5] = newCell.index;
		}
		else
		{
			newCell.neighbors[1] = -1;
		}

		//k3
		if (BigCellReference.TryGetValue(
			new Vector2(newCell.position.x, newCell.position.z + CellSize * CellsPerBigCellRow), out tempBigCell))
		{
			newCell.neighbors[2] = tempBigCell.index;
			tempBigCell.neighbors[6] = newCell.index;
		}
		else
		{
			newCell.neighbors[2] = -1;
		}

		//k4
		if (BigCellReference.TryGetValue(
			new Vector2(newCell.position.x - CellSize * CellsPerBigCellRow,
				newCell.position.z + CellSize * CellsPerBigCellRow), out tempBigCell))
		{
			newCell.neighbors[3] = tempBigCell.index;
			tempBigCell.neighbors[7] = newCell.index;
		}
		else
		{
			newCell.neighbors[3] = -1;
		}

		//kk1
		if (BigCellReference.TryGetValue(
			new Vector2(newCell.position.x - CellSize * CellsPerBigCellRow, newCell.position.z), out tempBigCell))
		{
			newCell.neighbors[4] = tempBigCell.index;
			tempBigCell.neighbors[0] = newCell.index;
		}
		else
		{
			newCell.neighbors[4] = -1;
		}

		//kk2
		if (BigCellReference.TryGetValue(
			new Vector2(newCell.position.x - CellSize * CellsPerBigCellRow,
				newCell.position.z - CellSize * CellsPerBigCellRow), out tempBigCell))
		{
			newCell.neighbors[5] = tempBigCell.index;
			tempBigCell.neighbors[1] = newCell.index;
		}
		else
		{
			newCell.neighbors[5] = -1;
		}

		//kk3
		if (BigCellReference.TryGetValue(
			new Vector2(newCell.position.x, newCell.position.z - CellSize * CellsPerBigCellRow), out tempBigCell))
		{
			newCell.neighbors[6] = tempBigCell.index;
			tempBigCell.neighbors[2] = newCell.index;
		}
		else
		{
			newCell.neighbors[6] = -1;
		}

		//kk4
		if (BigCellReference.TryGetValue(
			new Vector2(newCell.position.x + CellSize * CellsPerBigCellRow,
				newCell.position.z - CellSize * CellsPerBigCellRow), out tempBigCell))
		{
			newCell.neighbors[7] = tempBigCell.index;
			tempBigCell.neighbors[3] = newCell.index;
		}
		else
		{
			newCell.neighbors[7] = -1;
		}

		// Dictionary.Add throws ArgumentException if a big cell already has this position.
		BigCellReference.Add(new Vector2(newCell.position.x, newCell.position.z), newCell);

		return newCell;
	}

	#endregion

	#region Cell Recognition Methods

	public Vector3 getBasePosition(Vector3 worldPosition)
	{
		return GetCellThroughTriangleIndex(worldPosition).position;
	}

	/// <summary>
	/// Casts down from 10 units above the point, so the point may sit slightly below the mesh. Each
	/// cell contributes two consecutive triangles in Grid order, so triangle 7 belongs to Grid[3].
	/// The result is null off the mesh or when an extension button is hit first. The shared hit
	/// field is overwritten.
	/// </summary>
	public CellV2 GetCellThroughTriangleIndex(Vector3 worldPosition)
	{
		worldPosition += new Vector3(0, 10, 0);
		if (Physics.Raycast(worldPosition, Vector3.down, out hit, 1000, GridLayer) &&
		    hit.collider.tag != "extensionButton")
		{
			int i = hit.triangleIndex / 2;
			return Grid[i];
		}

		return null;
	}

	/// <summary>
	/// Collects the footprint by following stored neighbour indices, appends those cells to
	/// freeCells and marks them free. GetCellThroughTriangleIndex raycasts again on each call.
	/// </summary>
	public void setCellsToFree(Vector3 worldPosition, int[] neighbourCode)
	{
		if (GetCellThroughTriangleIndex(worldPosition) != null)
		{
			CellV2[] cells = GetWouldBeOccupyCells(GetCellThroughTriangleIndex(worldPosition), neighbourCode);
			freeCells.AddRange(cells);
			SetCellState(CellV2.state.free, cells);
		}
		else
		{
			Debug.Log("Cell could not be set correctly to free");
		}
	}

	/// <summary>
	/// Removes the footprint from freeCells and marks it occupied. Resetting lastCellIndex discards
	/// ValidMove's cached answer, which no longer holds.
	/// </summary>
	public void SetCellsToOccupied(Vector3 worldPosition, int[] neighbourCode)
	{
		if (GetCellThroughTriangleIndex(worldPosition) != null)
		{
			CellV2[] cells = GetWouldBeOccupyCells(GetCellThroughTriangleIndex(worldPosition), neighbourCode);

			foreach (var cell in cells)
				freeCells.Remove(cell);


			SetCellState(CellV2.state.occupied, cells);

			lastCellIndex = -1;
		}
		else
		{
			Debug.Log("Cell could not be set correctly to occupied");
		}
	}

	public void SetPlacementMeshInvisible()
	{
		if (meshR != null)
			meshR.enabled = false;
	}

	public void SetPlacementMeshVisible()
	{
		if (meshR != null)
			meshR.enabled = true;
	}

	/// <summary>
	/// Runs CheckCells only when the probe moves to another cell or after the cache is reset. The
	/// cache keys only on the cell index, so the stored answer is reused for the same cell whatever
	/// neighbourCode is passed.
	/// </summary>
	public bool ValidMove(Vector3 worldPosition, int[] neighbourCode)
	{
		if (GetCellThroughTriangleIndex(worldPosition) != null)
		{
			if (lastCellIndex != GetCellThroughTriangleIndex(worldPosition).index || lastCellIndex == -1)
			{
				lastCellIndex = GetCellThroughTriangleIndex(worldPosition).index;
				lastMoveValid = CheckCells(GetCellThroughTriangleIndex(worldPosition), neighbourCode);
				return lastMoveValid;
			}

			lastCellIndex = GetCellThroughTriangleIndex(worldPosition).index;
			return lastMoveValid;
		}
		else
		{
			return false;
		}
	}

	#endregion

	#region Island Generation Setup

	/// <summary>
	/// Hides the base island's children from 1 up to childCount - 5, then shows one of children
	/// 1-4. The choice depends on whether BigGrid[3] has a -X neighbour and BigGrid[2] has a +X
	/// neighbour: neither gives 1, -X only 2, +X only 3, both 4. At least four big cells are
	/// needed.
	/// </summary>
	private void AssignBaseIslandBorder()
	{
		for (int i = 1; i < baseIsland.transform.childCount - 4; i++)
		{
			baseIsland.transform.GetChild(i).gameObject.SetActive(false);
		}

		bool neighbourLeft;
		if (BigGrid[3].neighbors[4] == -1)
			neighbourLeft = false;
		else
			neighbourLeft = true;

		bool neighbourRight;
		if (BigGrid[2].neighbors[0] == -1)
			neighbourRight = false;
		else
			neighbourRight = true;

		if (!neighbourLeft && !neighbourRight)
		{
			baseIsland.transform.GetChild(1).gameObject.SetActive(true);
		}
		else if (neighbourLeft && !neighbourRight)
		{
			baseIsland.transform.GetChild(2).gameObject.SetActive(true);
		}
		else if (!neighbourLeft && neighbourRight)
		{
			baseIsland.transform.GetChild(3).gameObject.SetActive(true);
		}
		else if (neighbourLeft && neighbourRight)
		{
			baseIsland.transform.GetChild(4).gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Each slot is found by a raycast one cell away, so the placement mesh must already include
	/// every cell. MaintainExtendingIsland rebuilds the mesh before calling this. It runs only on
	/// borderCells, which include every cell added since, so new cells and the old edge cells next
	/// to them both get links.
	/// </summary>
	private void AssignNeighbors(List<CellV2> cells)
	{
		//cache key parameter
		CellV2 tempCell;
		//neighbours are indexed counterclockwise starting east; [0]:east... [7]:southEast
		//compare the position of each key neighbour with each cell that is in the grid
		//if match assign cells index to the current key neighbour, if not assign it to -1 to indicate that there is no neighbour
		for (int i = 0; i < cells.Count; i++)
		{
			if ((tempCell = GetCellThroughTriangleIndex(cells[i].position + new Vector3(CellSize, 0, 0))) != null)
				cells[i].neighbors[0] = tempCell.index;
			else
				cells[i].neighbors[0] = -1;

			if ((tempCell = GetCellThroughTriangleIndex(cells[i].position + new Vector3(CellSize, 0, CellSize))) != null)
				cells[i].neighbors[1] = tempCell.index;
			else
				cells[i].neighbors[1] = -1;

			if ((tempCell = GetCellThroughTriangleIndex(cells[i].position + new Vector3(0, 0, CellSize))) != null)
				cells[i].neighbors[2] = tempCell.index;
			else
				cells[i].neighbors[2] = -1;

			if ((tempCell = GetCellThroughTriangleIndex(cells[i].position + new Vector3(-CellSize, 0, CellSize))) !=
			    null)
				cells[i].neighbors[3] = tempCell.index;
			else
				cells[i].neighbors[3] = -1;

			if ((tempCell = GetCellThroughTriangleIndex(cells[i].position + new Vector3(-CellSize, 0, 0))) != null)
				cells[i].neighbors[4] = tempCell.index;
			else
				cells[i].neighbors[4] = -1;

			if ((tempCell = GetCellThroughTriangleIndex(cells[i].position + new Vector3(-CellSize, 0, -CellSize))) !=
			    null)
				cells[i].neighbors[5] = tempCell.index;
			else
				cells[i].neighbors[5] = -1;

			if ((tempCell = GetCellThroughTriangleIndex(cells[i].position + new Vector3(0, 0, -CellSize))) != null)
				cells[i].neighbors[6] = tempCell.index;
			else
				cells[i].neighbors[6] = -1;

			if ((tempCell = GetCellThroughTriangleIndex(cells[i].position + new Vector3(CellSize, 0, -CellSize))) !=
			    null)
				cells[i].neighbors[7] = tempCell.index;
			else
				cells[i].neighbors[7] = -1;
		}
	}

	/// <summary>
	/// The collections are created here because OnLoad (LoadGrid) fills them before OnInitialized
	/// (Initialize) reads them. The unsubscribe before each subscribe avoids double handlers.
	/// </summary>
	private void Awake()
	{
		Instance = this;
		Grid = new List<CellV2>();
		freeCells = new List<CellV2>();
		BigGrid = new List<BigCellV2>();
		BigCellReference = new Dictionary<Vector2, BigCellV2>();
		extensionButtons = new List<GameObject>();
		GameManager.OnLoad -= LoadGrid;
		GameManager.OnLoad += LoadGrid;
		GameManager.OnInitialized -= Initialize;
		GameManager.OnInitialized += Initialize;
	}

	/// <summary>
	/// Walks the footprint by position: each code 1-8 moves one cell from the previous step (1 +X …
	/// 8 +X-Z, matching neighbour slot code - 1). It fails at the first occupied cell. Off-grid
	/// steps add nothing, so the count falls short. Example: {1, 3, 5} visits the start, east,
	/// north-east and north cells, and needs 4 free cells. A code outside 1-8 does not move, so the
	/// same cell is counted twice.
	/// </summary>
	private bool CheckCells(CellV2 cell, int[] neighbourCode)
	{
		int shouldBeCell = 0;

		Vector3 addedOffset = cell.position;
		if (cell.currentCellState == CellV2.state.free)
			shouldBeCell++;
		else if (cell.currentCellState == CellV2.state.occupied)
		{
			return false;
		}

		for (int i = 0; i < neighbourCode.Length; i++)
		{
			CellV2 tempCell;

			switch (neighbourCode[i])
			{
				case 1:
					addedOffset += new Vector3(CellSize, 0, 0);
					break;
				case 2:
					addedOffset += new Vector3(CellSize, 0, CellSize);
					break;
				case 3:
					addedOffset += new Vector3(0, 0, CellSize);
					break;
				case 4:
					addedOffset += new Vector3(-CellSize, 0, CellSize);
					break;
				case 5:
					addedOffset += new Vector3(-CellSize, 0, 0);
					break;
				case 6:
					addedOffset += new Vector3(-CellSize, 0, -CellSize);
					break;
				case 7:
					addedOffset += new Vector3(0, 0, -CellSize);
					break;
				case 8:
					addedOffset += new Vector3(CellSize, 0, -CellSize);
					break;
				default:
					break;
			}

			if ((tempCell = GetCellThroughTriangleIndex(addedOffset)) != null)
			{
				if (tempCell.currentCellState == CellV2.state.free)
					shouldBeCell++;
				else if (tempCell.currentCellState == CellV2.state.occupied)
				{
					return false;
				}
			}
		}

		if (shouldBeCell == neighbourCode.Length + 1)
			return true;
		else
			return false;
	}

	/// <summary>
	/// Cells are gathered first and removed afterwards so borderCells is not changed while it is
	/// being looped over. The inner loop stops at the first -1, so only cells with all eight
	/// neighbours reach the last slot and are removed.
	/// </summary>
	private void CleanOutBorderCellList()
	{
		List<CellV2> cellsToBeDeleted = new List<CellV2>();
		for (int i = 0; i < borderCells.Count; i++)
		{
			for (int j = 0; j < borderCells[i].neighbors.Length; j++)
			{
				if (borderCells[i].neighbors[j] == -1)
					break;
				else if (j == borderCells[i].neighbors.Length - 1 && borderCells[i].neighbors[j] != -1)
					cellsToBeDeleted.Add(borderCells[i]);
			}
		}

		foreach (var cell in cellsToBeDeleted)
		{
			borderCells.Remove(cell);
		}
	}

	/// <summary>
	/// Masks missing from this table make GenerateBorders leave that side's border object as it is.
	/// </summary>
	private void GenerateBorderReferences()
	{
		borderReferences = new Dictionary<byte, int>();

		//assign corner Directions
		borderReferences.Add(0b00011011, 0); //upper left corner
		borderReferences.Add(0b00011010, 0); //upper left corner
		borderReferences.Add(0b00001011, 0); //upper left corner
		borderReferences.Add(0b00001010, 0); //upper left corner

		borderReferences.Add(0b00000010, 1); //lower left corner
		borderReferences.Add(0b00000011, 1); //lower left corner

		borderReferences.Add(0b00010010, 2); //lower right corner
		borderReferences.Add(0b00010011, 2); //lower right corner

		borderReferences.Add(0b00001000, 3); //upper right corner
		borderReferences.Add(0b00011000, 3); //upper right corner

		//assign standard Directions
		borderReferences.Add(0b00000000, 4); //left border
		borderReferences.Add(0b00010000, 5); //bottom border
		borderReferences.Add(0b00011001, 6); //right border
		borderReferences.Add(0b00001001, 6); //right border
		borderReferences.Add(0b00000001, 7); //top border
		borderReferences.Add(0b00010001, 8); //top border
	}

	/// <summary>
	/// For each side i (0 +X, 1 +Z, 2 -X, 3 -Z), bit j marks whether neighbour slot (2i + j + 6) %
	/// 8 exists. For i = 0 that covers slots 6, 7, 0, 1, 2, so bit 2 is the side itself. An open
	/// side gets its table variant from child index + i × 9 of the island modules. A closed side
	/// removes the neighbour's border that faces back.
	/// </summary>
	private void GenerateBorders(BigCellV2 cell)
	{
		for (int i = 0; i < cell.Borders.Length; i++)
		{
			byte currentBit = 0b00000000;

			//neighbour code is rotated if not from the west direction anymore
			//(6 is added because it effectivly shifts indexes ex. (4 + 6) % 8 == 2)
			for (int j = 0; j < 5; j++)
			{
				if (cell.neighbors[(i * 2 + j + 6) % 8] != -1)
					currentBit |= (byte)(1 << (j));
			}

			if (cell.neighbors[i * 2] == -1)
			{
				if (borderReferences.TryGetValue(currentBit, out int index))
				{
					index += i * 9;

					Destroy(cell.Borders[i]);

					GameObject go = Instantiate(islandModule.transform.GetChild(index).gameObject);
					go.transform.position = cell.position;
					cell.Borders[i] = go;
				}
			}

			//delete the border on the other cell if a neighbour was added
			if (cell.neighbors[i * 2] != -1)
			{
				//get neighbouring cell and search its border to delete it
				BigCellV2 neighbour = BigGrid[cell.neighbors[i * 2]];
				for (int j = 0; j < neighbour.Borders.Length; j++)
				{
					if (neighbour.neighbors[j * 2] == cell.index)
					{
						Destroy(neighbour.Borders[j]);
					}
				}
			}
		}

		// The +Z borders of big cells 2 and 3 are removed on every call, and the base island
		// variant is reapplied, so at least four big cells must exist.
		if (BigGrid[2].Borders[1] != null)
		{
			Destroy(BigGrid[2].Borders[1]);
		}

		if (BigGrid[3].Borders[1] != null)
		{
			Destroy(BigGrid[3].Borders[1]);
		}

		AssignBaseIslandBorder();
	}

	/// <summary>
	/// Called once from Initialize, after the loaded states are known; later cells reach freeCells
	/// through AddCell.
	/// </summary>
	private void GenerateFreeCellList()
	{
		foreach (CellV2 cell in Grid)
		{
			if (cell.currentCellState == CellV2.state.free)
				freeCells.Add(cell);
		}
	}

	/// <summary>
	/// Builds six unshared vertices per cell, so cell k owns vertices 6k to 6k+5 and triangles 2k
	/// and 2k+1. That layout lets triangleIndex / 2 name the Grid index and colour slices of 6.
	/// Both triangles wind clockwise seen from above, Unity's front-face order, so they face up
	/// toward the downward raycasts. scale shrinks each quad about its cell centre.
	/// </summary>
	private void GeneratePlacementMesh(List<CellV2> cells, Mesh mesh, float scale = 1f)
	{
		if (mesh != null)
			mesh.Clear(); //to generate a new mesh we need to clear the mesh first

		if (meshCollider != null)
			meshCollider.sharedMesh = null; //needed to update Collider

		Vector3[] vertices = new Vector3[cells.Count * 6];

		Vector3 vertex0 = new Vector3(CellSize / 2, 0, -CellSize / 2) * scale;
		Vector3 vertex1 = new Vector3(CellSize / 2, 0, CellSize / 2) * scale;
		Vector3 vertex2 = new Vector3(-CellSize / 2, 0, CellSize / 2) * scale;
		Vector3 vertex3 = new Vector3(-CellSize / 2, 0, -CellSize / 2) * scale;

		for (int i = 0; i < cells.Count; i++)
		{
			Vector3 pos = cells[i].position;
			vertices[i * 6] = pos + vertex0;
			vertices[i * 6 + 1] = pos + vertex1;
			vertices[i * 6 + 2] = pos + vertex2;
			vertices[i * 6 + 3] = pos + vertex2;
			vertices[i * 6 + 4] = pos + vertex0;
			vertices[i * 6 + 5] = pos + vertex3;
		}

		int[] triangles = new int[vertices.Length];
		for (int i = 0; i < triangles.Length; i += 6)
		{
			triangles[i + 0] = i + 0 + 2;
			triangles[i + 1] = i + 1;
			triangles[i + 2] = i + 0;
			triangles[i + 3] = i + 3 + 0;
			triangles[i + 4] = i + 4 + 0;
			triangles[i + 5] = i + 5;
		}

		Vector2[] uvs = new Vector2[vertices.Length];

		Vector2 v0 = new Vector2(0, 1) * 1;
		Vector2 v1 = new Vector2(1, 1) * 1;
		Vector2 v2 = new Vector2(1, 0) * 1;
		Vector2 v3 = new Vector2(0, 0) * 1;

		for (int i = 0; i < uvs.Length; i += 6)
		{
			uvs[i + 0] = v0;
			uvs[i + 1] = v1;
			uvs[i + 2] = v2;
			uvs[i + 3] = v2;
			uvs[i + 4] = v0;
			uvs[i + 5] = v3;
		}

		mesh.vertices = vertices;
		mesh.triangles = triangles;
		mesh.uv = uvs;
		mesh.RecalculateBounds();
		mesh.RecalculateNormals();

		meshCollider.sharedMesh = mesh;
	}

	/// <summary>
	/// Uses the neighbour links as loaded, adding a cell once on its first -1 slot. Initialize
	/// calls it a single time.
	/// </summary>
	private void GetBorderCells(List<CellV2> cells)
	{
		for (int i = 0; i < cells.Count; i++)
		{
			for (int j = 0; j < cells[i].neighbors.Length; j++)
			{
				if (cells[i].neighbors[j] == -1)
				{
					borderCells.Add(cells[i]);
					break;
				}
			}
		}
	}

	private void GetBorderCellsForCellRange()
	{
		float[] minMaxXZ = GetMinMaxXZ(Grid);

		for (int i = 0; i < Grid.Count; i++)
		{
			if (Grid[i].position.x == minMaxXZ[0]
			    || Grid[i].position.x == minMaxXZ[1]
			    || Grid[i].position.z == minMaxXZ[2]
			    || Grid[i].position.z == minMaxXZ[3])
			{
				borderCells.Add(Grid[i]);
			}
		}

		Debug.Log("Bordercells Count: " + borderCells.Count);
	}

	/// <summary>
	/// 0 = minx
	/// 1 = maxx
	/// 2 = minz
	/// 3 = maxz
	/// </summary>
	/// <param name="cells"></param>
	/// <returns></returns>
	private float[] GetMinMaxXZ(List<CellV2> cells)
	{
		float[] minMaxXZ = new float[] { 100000, -100000, 100000, -100000 };

		for (int i = 0; i < cells.Count; i++)
		{
			if (cells[i].position.x < minMaxXZ[0])
				minMaxXZ[0] = cells[i].position.x;

			if (cells[i].position.x > minMaxXZ[1])
				minMaxXZ[1] = cells[i].position.x;

			if (cells[i].position.z < minMaxXZ[2])
				minMaxXZ[2] = cells[i].position.z;

			if (cells[i].position.z > minMaxXZ[3])
				minMaxXZ[3] = cells[i].position.z;
		}

		return minMaxXZ;
	}

	/// <summary>
	/// Walks the stored neighbour links: code c follows neighbors[c - 1] from the last cell
	/// reached. A missing link skips that step, so the next step starts from the same cell.
	/// Example: {1, 3, 5} gives the cell, its east neighbour, that one's north, then its west.
	/// </summary>
	private CellV2[] GetWouldBeOccupyCells(CellV2 cell, int[] neighbourCode)
	{
		CellV2 tempCell = cell;
		List<CellV2> tempCells = new List<CellV2>();

		tempCells.Add(cell);

		for (int i = 0; i < neighbourCode.Length; i++)
		{
			if (tempCell.neighbors[neighbourCode[i] - 1] != -1)
			{
				tempCells.Add(Grid[tempCell.neighbors[neighbourCode[i] - 1]]);
				tempCell = Grid[tempCell.neighbors[neighbourCode[i] - 1]];
			}
		}

		return tempCells.ToArray();
	}

	private CellV2[] GetOccupiedCells(CellV2 cell, int[] neighbourCode)
	{
		CellV2 tempCell = cell;
		List<CellV2> tempCells = new List<CellV2>();
		Vector3 tempPosition = cell.position;


		tempCells.Add(cell);

		for (int i = 0; i < neighbourCode.Length; i++)
		{
			switch (neighbourCode[i])
			{
				case 1:
					tempPosition += new Vector3(CellSize, 0, 0);
					break;
				case 2:
					tempPosition += new Vector3(CellSize, 0, CellSize);
					break;
				case 3:
					tempPosition += new Vector3(0, 0, CellSize);
					break;
				case 4:
					tempPosition += new Vector3(-CellSize, 0, CellSize);
					break;
				case 5:
					tempPosition += new Vector3(-CellSize, 0, 0);
					break;
				case 6:
					tempPosition += new Vector3(-CellSize, 0, -CellSize);
					break;
				case 7:
					tempPosition += new Vector3(0, 0, -CellSize);
					break;
				case 8:
					tempPosition += new Vector3(CellSize, 0, -CellSize);
					break;
				default:
					break;
			}

			if ((tempCell = GetCellThroughTriangleIndex(tempPosition)) != null)
				tempCells.Add(tempCell);
		}

		return tempCells.ToArray();
	}

	/// <summary>
	/// Order matters: BigGrid must be loaded for BigGrid[0]; border cells come before the extents;
	/// the border table comes before SpawnExtensionModule, which uses it. The first four big cells
	/// get no island module. OnGridLoaded fires once and is then cleared, so each subscriber runs
	/// only for the first load.
	/// </summary>
	private void Initialize()
	{
		extensionArrow = CachedResources.Load("UI/World Space/Extension Button") as GameObject;
		islandModule = CachedResources.Load("World/Basics/Island Modules") as GameObject;

		baseIsland = Instantiate(Resources.Load<GameObject>("World/Basics/BaseIsland"));
		baseIsland.transform.position = BigGrid[0].position + new Vector3(30, 0, 30);
		ParticleSystem[] particleSystems = baseIsland.GetComponentsInChildren<ParticleSystem>();

		// The base island needs at least three particle systems; low-end devices show only the
		// third, others the first two.
		if (GameManager.LowEndDevice)
		{
			particleSystems[0].gameObject.SetActive(false);
			particleSystems[1].gameObject.SetActive(false);
			particleSystems[2].gameObject.SetActive(true);
		}
		else
		{
			particleSystems[0].gameObject.SetActive(true);
			particleSystems[1].gameObject.SetActive(true);
			particleSystems[2].gameObject.SetActive(false);
		}



		GetBorderCells(Grid);
		GetIslandExtends();

		GenerateBorderReferences();

		for (int i = 0; i < BigGrid.Count; i++)
		{
			if (i < 4)
				SpawnExtensionModule(BigGrid[i], true);
			else
				SpawnExtensionModule(BigGrid[i]);
		}

		InitializeFirstPlacementMesh();

		SetPlacementMeshInvisible();
		GenerateFreeCellList();
		if (OnGridLoaded != null)
		{
			OnGridLoaded();
			OnGridLoaded = null;
		}
	}

	/// <summary>
	/// meshCollider must be assigned before GeneratePlacementMesh, which sets its sharedMesh.
	/// meshFilter.sharedMesh returns the Mesh just assigned, and MarkDynamic suits a mesh rebuilt
	/// on each extension.
	/// </summary>
	private void InitializeFirstPlacementMesh()
	{
		GameObject placementMeshPrefab = CachedResources.Load("World/Basics/PlacementGridPrefab") as GameObject;
		GameObject placementMesh = Instantiate(placementMeshPrefab);

		placementMesh.transform.position = new Vector3(0, 0.1f, 0);

		meshCollider = placementMesh.GetComponent<MeshCollider>();

		MeshFilter meshFilter = placementMesh.GetComponent<MeshFilter>();
		meshR = placementMesh.GetComponent<MeshRenderer>();

		meshFilter.mesh = new Mesh();
		GeneratePlacementMesh(Grid, meshFilter.sharedMesh);

		mesh = meshFilter.sharedMesh;
		mesh.MarkDynamic();

		ColorPlacementMesh(mesh, baseColor);
	}

	/// <summary>
	/// Saved dictionaries are read by key from 0 to Count - 1, so keys must run without gaps for
	/// Grid and BigGrid positions to equal the cell indices. Big cells whose Borders came back null
	/// get an empty four-slot array, so GenerateBorders can index it.
	/// </summary>
	private void LoadGrid()
	{
		//load Grid version
		if (SaveManager.Module.Get<string>("cells") != null && SaveManager.Module.Get<string>("bigCells") != null)
		{
			CellV2 tempCell;
			Dictionary<int, CellV2> tmpCells =
				JsonConvert.DeserializeObject<Dictionary<int, CellV2>>(SaveManager.Module.Get<string>("cells"));
			for (int i = 0; i < tmpCells.Count; i++)
			{
				tempCell = new CellV2();

				if (tmpCells.TryGetValue(i, out tempCell))
					Grid.Add(tempCell);
			}

			//load BigGrid Version
			BigCellV2 tempBigCell;
			Dictionary<int, BigCellV2> tmpBigCells =
				JsonConvert.DeserializeObject<Dictionary<int, BigCellV2>>(SaveManager.Module.Get<string>("bigCells"));
			for (int i = 0; i < tmpBigCells.Count; i++)
			{
				tempBigCell = new BigCellV2();
				if (tmpBigCells.TryGetValue(i, out tempBigCell))
				{
					BigGrid.Add(tempBigCell);
					if (tmpBigCells[i].Borders == null)
						tmpBigCells[i].Borders = new GameObject[4];

					BigCellReference.Add(new Vector2(BigGrid[i].position.x, BigGrid[i].position.z), BigGrid[i]);
				}
			}
		}
		//load Grid version backUP for old saveStates
		else
		{
			LoadGridAndReferences();
		}

		SetExtensionLevel();
	}

	/// <summary>
	/// Builds Grid and BigGrid from bundled text resources where records are separated by '#';
	/// FromJsonOverwrite fills the fields of each new object.
	/// </summary>
	private void LoadGridAndReferences()
	{
		CellV2 cell;
		string temptext = (Resources.Load("World/Basics/gridSave") as TextAsset).text;
		string[] stringCells = temptext.Split('#');
		for (int i = 0; i < stringCells.Length - 1; i++) //the last element is an empty string
		{
			cell = new CellV2();
			Grid.Add(cell);
			JsonUtility.FromJsonOverwrite(stringCells[i],
				Grid[i]);
		}

		temptext = (Resources.Load("World/Basics/bigGridSave") as TextAsset).text;
		stringCells = temptext.Split('#');


		BigCellV2 tempBC;
		for (int i = 0; i < stringCells.Length - 1; i++)
		{
			tempBC = new BigCellV2();
			BigGrid.Add(tempBC);

			JsonUtility.FromJsonOverwrite(stringCells[i], BigGrid[i]);

			BigCellReference.Add(new Vector2(BigGrid[i].position.x, BigGrid[i].position.z), BigGrid[i]);
		}
	}

	/// <summary>
	/// Order matters: buttons are respawned from the updated BigGrid, and the mesh is rebuilt so
	/// raycasts see new cells. Only then are border neighbours assigned, fully enclosed cells
	/// pruned and the extents recomputed.
	/// </summary>
	private void MaintainExtendingIsland()
	{
		DestroyExtensionButtons();
		SpawnExtensionButtons();

		GeneratePlacementMesh(Grid, mesh);

		AssignNeighbors(borderCells);
		CleanOutBorderCellList();

		//update IslandExtends
		GetIslandExtends();
	}

	private void OnDisable()
	{
		GameManager.OnLoad -= LoadGrid;
		GameManager.OnInitialized -= Initialize;
	}

	private void RotateBuildingClockwise()
	{
		SelectedBuilding.transform.Rotate(new Vector3(0, 90, 0));

		for (int i = 0; i < SelectedBuilding.NeighbourCode.Length; i++)
		{
			SelectedBuilding.NeighbourCode[i] -= 2;
			if (SelectedBuilding.NeighbourCode[i] == 0)
			{
				SelectedBuilding.NeighbourCode[i] = 8;
			}

			if (SelectedBuilding.NeighbourCode[i] == -1)
			{
				SelectedBuilding.NeighbourCode[i] = 7;
			}

			if (SelectedBuilding.ShiftXorZ)
			{
				SelectedBuilding.RayCastBaseAnchor.x *= -1;
				SelectedBuilding.ShiftXorZ = false;
			}
			else
			{
				SelectedBuilding.RayCastBaseAnchor.z *= -1;
				SelectedBuilding.ShiftXorZ = true;
			}
		}
	}

	private void RotateBuildingCounterClockwise()
	{
		SelectedBuilding.transform.Rotate(new Vector3(0, -90, 0));

		for (int i = 0; i < SelectedBuilding.NeighbourCode.Length; i++)
		{
			SelectedBuilding.NeighbourCode[i] = (SelectedBuilding.NeighbourCode[i] + 2) % 8;
			if (SelectedBuilding.NeighbourCode[i] == 0)
			{
				SelectedBuilding.NeighbourCode[i] = 8;
			}
		}

		if (SelectedBuilding.ShiftXorZ)
		{
			SelectedBuilding.RayCastBaseAnchor.x *= -1;
			SelectedBuilding.ShiftXorZ = false;
		}
		else
		{
			SelectedBuilding.RayCastBaseAnchor.z *= -1;
			SelectedBuilding.ShiftXorZ = true;
		}
	}

	/// <summary>
	/// Keys each cell by its index, which LoadGrid later reads back in order. Dictionary.Add throws
	/// if two cells share an index.
	/// </summary>
	public void SaveGrid()
	{
		//cell version
		Dictionary<int, CellV2> tmpCells = new Dictionary<int, CellV2>();
		tmpCells.Clear();
		foreach (CellV2 cell in Grid)
		{
			tmpCells.Add(cell.index, cell);
		}

		SaveManager.Module.Set("cells", JsonConvert.SerializeObject(tmpCells));

		//big cell version
		Dictionary<int, BigCellV2> tmpBigCells = new Dictionary<int, BigCellV2>();
		tmpBigCells.Clear();
		foreach (BigCellV2 cell in BigGrid)
		{
			tmpBigCells.Add(cell.index, cell);
		}

		SaveManager.Module.Set("bigCells", JsonConvert.SerializeObject(tmpBigCells));
	}

	/// <summary>
	/// Sets all of the given cells to the given state
	/// </summary>
	/// <param name="cells"></param>
	private void SetCellState(CellV2.state status, CellV2[] cells)
	{
		foreach (CellV2 cell in cells)
			cell.currentCellState = status;
	}

	public enum GridManagerState
	{
		free,
		building,
		moveBuilding,
		extendIsland
	};

	#endregion

	#region DEBUG Methods

	public static void DestroyDebugObjects()
	{
		foreach (var go in debugObjects) Destroy(go);
	}

	public static void DEBUGShowBorderCells()
	{
		// Draws a doubled-size capsule 5 units above each border cell; DestroyDebugObjects removes
		// them.
		foreach (CellV2 cell in Instance.borderCells)
		{
			GameObject go = GameObject.CreatePrimitive(PrimitiveType.Capsule);
			debugObjects.Add(go);
			go.transform.position = cell.position + new Vector3(0, 5, 0);
			go.transform.localScale = go.transform.localScale * 2;
		}
	}

	public static void DEBUGShowFreeCells()
	{
		foreach (CellV2 cell in Instance.freeCells)
		{
			GameObject go = GameObject.CreatePrimitive(PrimitiveType.Capsule);
			debugObjects.Add(go);
			go.transform.position = cell.position + new Vector3(0, 5, 0);
			go.transform.localScale = go.transform.localScale * 2;
		}
	}

	public static void SpawnDEBUGObject(Vector3 c, int scale)
	{
		GameObject go = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
		debugObjects.Add(go);
		go.transform.position = c + new Vector3(0, 5, 0);
		go.transform.localScale = new Vector3(1, 10, 1) * scale;
	}

	/// <summary>
	/// A free cell inside the viewport is in both lists and is counted twice.
	/// </summary>
	public static int DebugCellCount()
	{
		return Instance.freeCells.Count + Instance.viewportCells.Count;
	}

	#endregion

	#region private Cell Highlight methods

	private void SetSpecificCellColor(int cellIndex, Color32 color)
	{
		for (int i = 0; i < 6; i++)
		{
			colors[cellIndex * 6 + i] = color;
		}

		mesh.colors32 = colors;
	}

	#endregion

	/// <summary>
	/// Puts a button on each open side, meaning neighbour slots 0, 2, 4 or 6 at -1, of every big
	/// cell. With 10 cells of size 10, bigGridSideLength is 60: the button sits 60 from the block
	/// centre, slightly below the grid, scaled to (70, 30, 1). Orientation 0-3 follows the slot
	/// order +X, +Z, -X, -Z that ExtendIsland reads.
	/// </summary>
	private void SpawnExtensionButtons()
	{
		float bigGridSideLength = CellsPerBigCellRow / 2f * CellSize + CellSize;
		Vector3 tempSizeForExtension = new Vector3(CellsPerBigCellRow * CellSize - (bigGridSideLength / 2),
			bigGridSideLength / 2, 1);

		for (int i = 0; i < BigGrid.Count; i++)
		{
			for (int j = 0; j < BigGrid[i].neighbors.Length; j = j + 2)
			{
				if (BigGrid[i].neighbors[j] == -1)
				{
					GameObject extensionButton = Instantiate(extensionArrow);
					extensionButton.transform.localScale = tempSizeForExtension;
					extensionButton.tag = "extensionButton";
					extensionButton.GetComponent<ExtensionButtonHelper>().parentCell = BigGrid[i];

					//j=0 => North
					if (j == 0)
					{
						extensionButton.transform.position =
							BigGrid[i].position + new Vector3(bigGridSideLength, -0.3f,
								0);
						extensionButton.transform.forward = Vector3.right;
						extensionButton.GetComponent<ExtensionButtonHelper>().Orientation = 0;
					}
					//j=2 => East
					else if (j == 2)
					{
						extensionButton.transform.position =
							BigGrid[i].position + new Vector3(0, -0.3f,
								bigGridSideLength);
						extensionButton.transform.forward = Vector3.forward;
						extensionButton.GetComponent<ExtensionButtonHelper>().Orientation = 1;
					}
					//j=4 => South
					else if (j == 4)
					{
						extensionButton.transform.position =
							BigGrid[i].position + new Vector3(-bigGridSideLength, -0.3f,
								0);
						extensionButton.transform.forward = Vector3.left;
						extensionButton.GetComponent<ExtensionButtonHelper>().Orientation = 2;
					}
					//j=6 => West
					else if (j == 6)
					{
						extensionButton.transform.position =
							BigGrid[i].position + new Vector3(0, -0.3f,
								-bigGridSideLength);
						extensionButton.transform.forward = -Vector3.forward;
						extensionButton.GetComponent<ExtensionButtonHelper>().Orientation = 3;
					}

					extensionButton.transform.Rotate(90, 0, 0);

					extensionButtons.Add(extensionButton);

					//Hot fix, destroys the button if it is out of bounds.
					if (j == 2 && BigGrid[i].position.z + bigGridSideLength > 100)
					{
						extensionButtons.Remove(extensionButton);
						Destroy(extensionButton);
					}
				}
			}
		}
	}

	/// <summary>
	/// Child 36 of the island modules, the first index past the four groups of 9 border variants,
	/// is the block itself. Borders are regenerated for the cell and all eight neighbours, because
	/// diagonal neighbours' masks include it too.
	/// </summary>
	private void SpawnExtensionModule(BigCellV2 cell, bool noIsland = false)
	{
		if (!noIsland)
		{
			GameObject go = Instantiate(islandModule.transform.GetChild(36).gameObject);

			go.transform.position = cell.position;
		}

		GenerateBorders(cell);

		for (int i = 0; i < cell.neighbors.Length; i++)
		{
			if (cell.neighbors[i] != -1)
				GenerateBorders(BigGrid[cell.neighbors[i]]);
		}

		if (BigGrid.Count > 4)
			SetExtensionLevel();

		return;
	}
}
