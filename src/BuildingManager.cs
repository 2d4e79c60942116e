/*
 * Keeps a static list of the placed buildings and runs their life cycle: spawning shop purchases
 * into free grid spots, restoring them from the saved JSON and saving them back, rotating and
 * dragging them in building mode, and destroying them or turning them into obstacles. Grid
 * occupancy lives in GridManagerV2, so placing, moving, rotating and removing work by freeing or
 * occupying cells at a building's position plus RayCastBaseAnchor, using its NeighbourCode. Awake
 * hooks GameManager.OnInitialized, which loads config and the arrow prefab, and
 * GridManagerV2.OnGridLoaded, which loads the buildings. Input handlers are swapped between the
 * free state (zoom into production buildings, open storage) and the active building mode driven by
 * the ShowSelectedBuilding coroutine. Other managers reach the selection, slots and fields through
 * Instance and the static helpers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;
using Alvario.Modules.Core;
using Alvario.Modules.SaveLoad;

public class BuildingManager : MonoBehaviour
{
    /// <summary>
    /// Raised once loading ends, from either loader. doneLoading is set only when this has a
    /// subscriber, and ZoomToNewBuilding stays inert until then.
    /// </summary>
    public static event FinishedLoading OnBuildingsLoaded;
    public delegate void FinishedLoading();

    /// <summary>
    /// Assigned in Awake. The static helpers and the input handlers that are subscribed through
    /// Instance depend on it.
    /// </summary>
    public static BuildingManager Instance;
    /// <summary>
    /// The placed building with ID 100. It is set by both loaders and by SpawnProductionBuilding.
    /// </summary>
    public static BaseBuilding Storage;
    /// <summary>
    /// The placed building with ID 102, set at the same points as Storage.
    /// </summary>
    public static BaseBuilding FellieStorage;
    public LayerMask BuildingLayer;
    public LayerMask NonBuildingLayer;
    /// <summary>
    /// free is the normal game view. active is building mode, and ShowSelectedBuilding keeps
    /// looping only while the state stays active.
    /// </summary>
    public enum BuildingManagerState { free, active }
    public BuildingManagerState CurrentState;
    public LayerMask GridLayer, FloorLayer;
    public BaseBuilding selectedProductionBuilding;
    /// <summary>
    /// Read-only static access to the instance's current selection. It throws if it is read before
    /// Awake has set Instance.
    /// </summary>
    public static BaseBuilding SelectedBuilding { get { return Instance.selectedBuilding; } }
    /// <summary>
    /// Non-null only between a successful TakeBuilding and the next PlaceBuilding. MoveBuilding and
    /// PlaceBuilding do nothing while it is null.
    /// </summary>
    public BaseBuilding PickedUpBuilding { get; set; }

    /// <summary>
    /// Config rows for every building type, filled in InitializeBuildings. GetProductionPower reads
    /// them in its level-based mode.
    /// </summary>
    public static List<ConfigSchemes.DataBuilding> BuildingData;

    /// <summary>
    /// The live set of placed buildings, static and recreated in Awake. The save order is this
    /// list's order, and save keys are indices into it.
    /// </summary>
    private static List<BaseBuilding> buildings;
    private bool gotBuilding, readyToBePlaced;
    /// <summary>
    /// The next unique ID to hand out. The loaders raise it above every saved ID so that new
    /// buildings never reuse one.
    /// </summary>
    private uint highestProductionID;
    private BaseBuilding selectedBuilding;
    private GameObject selectedBuildingArrow;
    /// <summary>
    /// Four arrow instances around the selected building, in the order +x, +z, -x, -z. They are
    /// created lazily by ShowSelectedBuilding and nulled out through DestroyImmediate.
    /// </summary>
    private GameObject[] selectedBuildingArrows;
    private bool doneLoading;
    private GUIBuildingModusOverlay buildingModusOverlay;
    private BaseBuilding lastSelectedBuilding;
    /// <summary>
    /// Half of the grid's cell size, set when building mode starts. It scales the arrow offsets.
    /// </summary>
    private float cellSize;

    /// <summary>
    /// Scratch raycast state shared by every input handler. Each handler overwrites it before
    /// reading it.
    /// </summary>
    private RaycastHit hit;
    /// <summary>
    /// The building's position at pickup. PlaceBuilding returns the building here when the drop
    /// spot is not valid.
    /// </summary>
    private Vector3 lastValidPosition;
    private Ray mouseRay;

    /// <summary>
    /// Returns the placed buildings whose config BUILDING_TYPE equals type. When id is not -1, it
    /// returns the buildings with that BuildingID instead and ignores type. The result comes back
    /// in the order of the building list.
    /// </summary>
    public static List<BaseBuilding> GetBuildingsOfType(string type, int id = -1)
    {
        List<BaseBuilding> retVal = new List<BaseBuilding>();
        if (id == -1)
        {
            retVal.AddRange(buildings.FindAll(obj => ConfigManager.GetBuilding(obj.BuildingID).BUILDING_TYPE == type));
            var list = retVal.OrderByDescending(b => b.transform.position.z).ThenBy(b => b.transform.position.x).ToList();
        }
        else
        {
            retVal.AddRange(buildings.FindAll(obj => obj.BuildingID == id));
            var list = retVal.OrderByDescending(b => b.transform.position.z).ThenBy(b => b.transform.position.x).ToList();
        }
        return retVal;
    }

    /// <summary>
    /// Counts the placed buildings with the given config ID by a linear scan. The result is 0 for
    /// an unknown ID.
    /// </summary>
    public int GetSpecificBuildingAmount(int buildingId)
    {
        int retVal = 0;
        for (int i = 0; i < buildings.Count; i++)
        {
            if (buildings[i].BuildingID == buildingId)
                retVal++;
        }
        return retVal;
    }

    /// <summary>
    /// Replaces a building with an obstacle at the same spot, raised 0.1 so that it renders above
    /// the ground. The grid is not touched, so the cells stay occupied and pass to the obstacle.
    /// The obstacle takes over the old UniqueBuildingID, which keeps references by that ID pointing
    /// at this spot.
    /// </summary>
    public void SpawnObstacle(BaseBuilding oldBuilding)
    {
        oldBuilding.Broken = true;
        UnlockInfo.SetSingularItemToUnseen(1, oldBuilding.BuildingID);

        buildings.Remove(oldBuilding);

        GameObject obstacle = Instantiate(CachedResources.Load("World/Food/Obstacle") as GameObject);
        obstacle.transform.position = oldBuilding.transform.position + new Vector3(0, 0.1f, 0);
        buildings.Add(obstacle.GetComponent<BaseBuilding>());
        obstacle.GetComponent<BaseBuilding>().UniqueBuildingID = oldBuilding.UniqueBuildingID;

        // DestroyImmediate removes the old object in the same frame, so nothing can find it
        // between the list swap and the end of the frame.
        DestroyImmediate(oldBuilding.gameObject);
    }

    /// <summary>
    /// A click handler used only in building mode. A click on a collider tagged Obstacle on the
    /// building layer opens the removal pop-up for that obstacle.
    /// </summary>
    private void OpenObstacleDestructionWindow(Vector3 mousePosition)
    {
        if (CurrentState != BuildingManagerState.active)
            return;

        mouseRay = CameraManager.GameCamera.ScreenPointToRay(mousePosition);
        if (Physics.Raycast(mouseRay, out hit, 1000f, BuildingLayer))
        {
            if (hit.collider.tag == "Obstacle")
            {
                SoundManager.PlayUISound("unusable", 1f);
                OpenObstacleDestructionWindow(hit.collider.GetComponent<BaseBuilding>());
            }
        }
    }

    /// <summary>
    /// Opens the premium pop-up that removes this obstacle or all of them; the building mode
    /// overlay's destroy button opens it too.
    /// </summary>
    public void OpenObstacleDestructionWindow(BaseBuilding obstacle)
    {
        // Each obstacle's price is the per-cell global value times its footprint area, rounded up
        // on its own. With 1.3 per cell, a 2x2 obstacle costs ceil(5.2) = 6. The "remove all"
        // total is the sum of the rounded prices, not the rounded sum. A global value that cannot
        // be parsed makes float.Parse throw.
        float pricePerField = float.Parse(ConfigManager.GetGlobalValue("obstacleprice_per_field"));
        int obstaclePrice = Mathf.CeilToInt(pricePerField * obstacle.Size.x * obstacle.Size.y);
        var list = GetAllBuildingsOfType("obstacle");
        int totalPrice = 0;
        for (int i = 0; i < list.Count; i++)
        {
            totalPrice += Mathf.CeilToInt(pricePerField * list[i].Size.x * list[i].Size.y);
        }
        WindowManager.OpenWindow<PremiumPayPopUp>(true, false, true, false, false, true).SetAsRemoveObstaclePopUp(obstacle, list, obstaclePrice, totalPrice);
    }

    /// <summary>
    /// The same type filter as GetBuildingsOfType without the id branch. It is kept private for the
    /// obstacle pricing.
    /// </summary>
    private List<BaseBuilding> GetAllBuildingsOfType(string type)
    {
        List<BaseBuilding> retVal = new List<BaseBuilding>();
        for (int i = 0; i < buildings.Count; i++)
        {
            if (ConfigManager.GetBuilding(buildings[i].BuildingID).BUILDING_TYPE == type)
                retVal.Add(buildings[i]);
        }
        return retVal;
    }

    /// <summary>
    /// Returns pairs of [building ID, count] for field, production, tree and enclosure types. With
    /// easyType, it counts the placed buildings. Otherwise it counts config entries, so the pairs
    /// describe what the player's level allows rather than what is built. Pairs come in the order
    /// each ID first appears, because GroupBy keeps first-occurrence order.
    /// </summary>
    public int[][] GetProductionPower(bool easyType = true)
    {
        string type;
        List<int> allBuildings = new List<int>();

        if (easyType)
        {
            for (int i = 0; i < buildings.Count; i++)
            {
                type = ConfigManager.GetBuilding(buildings[i].BuildingID).BUILDING_TYPE;

                if (type == "field"
                    || type == "production"
                    || type == "tree"
                    || type == "enclosure")
                {
                    allBuildings.Add(buildings[i].BuildingID);
                }
            }
        }
        else
        {
            // Each config building adds its ID once for every MINIMUM_LEVEL entry the player has
            // reached, stopping at the first entry that is too high. With MINIMUM_LEVEL {1, 5, 10}
            // and level 6, the ID is added twice, so its count is 2. The entries must be in
            // ascending order for the break to be right.
            for (int i = 0; i < BuildingData.Count; i++)
            {
                //Go through the max level!
                for (int j = 0; j < BuildingData[i].MINIMUM_LEVEL.Length; j++)
                {
                    //Compares the min level and the players current level
                    if (BuildingData[i].MINIMUM_LEVEL[j] <= PlayerManager.Level)
                    {
                        type = BuildingData[i].BUILDING_TYPE;

                        if (type == "field"
                            || type == "production"
                            || type == "tree"
                            || type == "enclosure")
                        {
                            allBuildings.Add(BuildingData[i].ID);
                        }
                    }
                    else
                        //Certain building is locked
                        break;
                }
            }
        }

        // Grouping turns the flat ID list into counts. For example, the list [22, 22, 100] becomes
        // {[22, 2], [100, 1]}.
        var group = allBuildings.GroupBy(i => i);

        int index = 0;
        int[][] returnArrays = new int[group.Count()][];

        foreach (var groupedIds in group)
        {
            returnArrays[index] = new int[2];
            returnArrays[index][0] = groupedIds.Key;
            returnArrays[index][1] = groupedIds.Count();
            index++;
        }
        return returnArrays;
    }

    /// <summary>
    /// Removes the current selection from building mode when config marks it destroyable. A
    /// decoration with MAX_PURCHASE 0 is given back as a present instead of being lost. Parking
    /// spaces (ID 0) and deco pins are unregistered from their managers before the building leaves
    /// the list.
    /// </summary>
    public void DestroyBuilding()
    {
        if (selectedBuilding != null)
        {
            if (!ConfigManager.GetBuilding(selectedBuilding.BuildingID).DESTROYABLE)
                return;

            if (ConfigManager.GetBuilding(selectedBuilding.BuildingID).BUILDING_TYPE == "decoration"
                && ConfigManager.GetBuilding(selectedBuilding.BuildingID).MAX_PURCHASE == 0)
            {
                PresentManager.AddPresent(presentType.Building, selectedBuilding.BuildingID, 1);
            }

            if (selectedBuilding.BuildingID == 0)
                CustomerManager.RemoveParkingSpace(selectedBuilding);

            if(selectedBuilding.ShopCategory == ShopCategories.Deco)
            {
                DecoManager.Instance.DestroyDecoPin(selectedBuilding);
            }

            buildings.Remove(selectedBuilding);
            // The cells are freed from the transform before Destroy. Unity destroys the object at
            // the end of the frame, so the position is still readable here either way.
            GridManagerV2.Instance.setCellsToFree(selectedBuilding.transform.position + selectedBuilding.RayCastBaseAnchor, selectedBuilding.NeighbourCode);
            Destroy(selectedBuilding.gameObject);
            // The selection moves to the last remaining building so that the overlay and the arrow
            // loop still have a target. When none remain, the arrows are removed instead, because
            // ShowSelectedBuilding would otherwise keep showing them.
            if (buildings.Count > 0)
                selectedBuilding = buildings[buildings.Count - 1];
            else
            {
                for (int i = 0; i < selectedBuildingArrows.Length; i++)
                {
                    if (selectedBuildingArrows[i] != null)
                        Destroy(selectedBuildingArrows[i]);
                }
            }
            
            SoundManager.PlayUISound("element_destruction", 1f);
        }
    }

    /// <summary>
    /// The batch variant of DestroyBuilding. It is used for "remove all obstacles" among others. It
    /// skips null entries, does no present refund, and plays the destruction sound once for the
    /// whole batch.
    /// </summary>
    public void DestroyBuilding(params BaseBuilding[] buildingsToRemove)
    {
        for (int i = 0; i < buildingsToRemove.Length; i++)
        {
            if(buildingsToRemove[i] != null)
            {
                if (!ConfigManager.GetBuilding(buildingsToRemove[i].BuildingID).DESTROYABLE)
                    return;

                if (buildingsToRemove[i].BuildingID == 0)
                    CustomerManager.RemoveParkingSpace(buildingsToRemove[i]);

                if (buildingsToRemove[i].ShopCategory == ShopCategories.Deco)
                {
                    DecoManager.Instance.DestroyDecoPin(buildingsToRemove[i]);
                }

                buildings.Remove(buildingsToRemove[i]);
                GridManagerV2.Instance.setCellsToFree(buildingsToRemove[i].transform.position + buildingsToRemove[i].RayCastBaseAnchor, buildingsToRemove[i].NeighbourCode);
                Destroy(buildingsToRemove[i].gameObject);
            }
        }
        SoundManager.PlayUISound("element_destruction", 1f);
    }

    /// <summary>
    /// Returns the index of the first empty field slot, marked -1 in FieldIDs, or -1 when every
    /// slot is planted. The index also selects the child transform that anchors the field model.
    /// </summary>
    public int FindFreeField(BaseBuilding building)
    {
        for (int i = 0; i < building.FieldIDs.Length; i++)
        {
            if (building.FieldIDs[i] == -1)
                return i;
        }
        return -1;
    }

    /// <summary>
    /// True when the building can start at least one of its products right now. Items above the
    /// player's level are skipped. An ingredient of category "field" is checked against the storage
    /// read with the flag set to true, and other items against the flag set to false. A recipe
    /// counts only when every ingredient amount is met, and a recipe with no ingredients passes at
    /// once (0 == 0).
    /// </summary>
    private bool EnoughResourcesForProduction(BaseBuilding building)
    {
        for (int i = 0; i < building.producedResources.Length; i++)
        {
            if (ConfigManager.GetItem(building.producedResources[i]).MINIMUM_LEVEL > PlayerManager.Level)
                continue;

            int resourceCount = 0;
            var requiredIngredients = ConfigManager.GetCraftingRecipe(building.producedResources[i]).INGREDIENTS;
            foreach (KeyValuePair<int, int> item in requiredIngredients)
            {
                if (ConfigManager.GetItem(item.Key).CATEGORY == "field")
                {
                    if (ProductionManager.Instance.GetStorageAmount(item.Key, true) >= item.Value)
                    {
                        resourceCount++;
                    }
                }
                else if (ProductionManager.Instance.GetStorageAmount(item.Key, false) >= item.Value)
                {
                    resourceCount++;
                }
            }
            if (resourceCount == requiredIngredients.Count)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Returns the first slot in state 0 of selectedProductionBuilding, or -1. It needs a building
    /// to have been selected by ZoomToFoodProductionBuilding first.
    /// </summary>
    public int GetFirstFreeSlot()
    {
        for (int i = 0; i < selectedProductionBuilding.ProductionSlots.Length; i++)
        {
            if (selectedProductionBuilding.ProductionSlots[i] == 0)
                return i;
        }
        return -1;
    }

    /// <summary>
    /// The first field building with an empty slot (state 0), for the advice bubble.
    /// </summary>
    public static bool IsThereANonProducingField(out Vector3 position)
    {
        // A field building qualifies when any of its ProductionSlots bytes is 0. When no building
        // qualifies, position is set to Vector3.zero and the method returns false.
        BaseBuilding building = GetBuildingsOfType("field").Find(b => Array.IndexOf(b.ProductionSlots, (byte)0) != -1);
        position = building != null ? building.transform.position : Vector3.zero;
        return building != null;
    }

    /// <summary>
    /// The first production building with an empty slot and the ingredients for one of its
    /// products in stock, for the advice bubble.
    /// </summary>
    public static bool IsThereANonProducingBuilding(out Vector3 position)
    {
        // Combines the free-slot test with EnoughResourcesForProduction. A building with an idle
        // slot but no stock is therefore not reported.
        BaseBuilding building = GetBuildingsOfType("production").Find(b => Array.IndexOf(b.ProductionSlots, (byte)0) != -1 && Instance.EnoughResourcesForProduction(b));
        position = building != null ? building.transform.position : Vector3.zero;
        return building != null;
    }

    /// <summary>
    /// A linear search by the UniqueBuildingID handed out by GenerateProductionID. It returns null
    /// when no placed building carries the ID.
    /// </summary>
    public BaseBuilding GetUniqueBuilding(uint uniqueID)
    {
        for (int i = 0; i < buildings.Count; i++)
        {
            if (buildings[i].UniqueBuildingID == uniqueID)
            {
                return buildings[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Resets the slot to "no field" (-1) and "free" (0) together so that FindFreeField and the
    /// slot checks agree, then removes the field model.
    /// </summary>
    public void RemoveField(BaseBuilding building, int fieldIndex)
    {
        building.FieldIDs[fieldIndex] = -1;
        building.ProductionSlots[fieldIndex] = 0;
        Destroy(building.Fields[fieldIndex]);
    }

    /// <summary>
    /// For 2x1 and 1x2 buildings, the anchor offset comes from the first neighbour code after
    /// rotation. 1 and 5 shift half a cell along x, and 3 and 7 shift it along z. Any other code
    /// gives no offset.
    /// </summary>
    private Vector3 GetRayCastAnchorForTwoByOneBuildings(int neighbourCode)
    {
        switch (neighbourCode)
        {
            case 1:
                return new Vector3(-5f, 5f, 0f);
            case 3:
                return new Vector3(0f, 5f, -5f);
            case 5:
                return new Vector3(5f, 5f, 0f);
            case 7:
                return new Vector3(0f, 5f, 5f);
            default:
                return Vector3.zero;
        }
    }

    /// <summary>
    /// Turns the selected building a quarter turn clockwise. The method computes the new codes and
    /// anchor, frees the current cells, and tests the new footprint. On success it commits the
    /// anchor, codes, flag and swapped Size and occupies the new cells. On failure it re-occupies
    /// the old cells. With spawning set, the freeing step is skipped because a freshly spawned
    /// building holds no cells yet.
    /// </summary>
    public void RotateBuildingClockwise(bool spawning = false)
    {
        int[] tempNeighbourCode = new int[selectedBuilding.NeighbourCode.Length];
        for (int i = 0; i < selectedBuilding.NeighbourCode.Length; i++)
        {
            tempNeighbourCode[i] = selectedBuilding.NeighbourCode[i];
            // Codes run from 1 to 8, and a clockwise turn subtracts 2 with wrap-around. 3 becomes
            // 1, 2 becomes 0 and then 8, and 1 becomes -1 and then 7.
            tempNeighbourCode[i] -= 2;

            if (tempNeighbourCode[i] == 0)
                tempNeighbourCode[i] = 8;

            if (tempNeighbourCode[i] == -1)
                tempNeighbourCode[i] = 7;
        }

        Vector3 tempRaycastAnchor = selectedBuilding.RayCastBaseAnchor;
        bool tempShiftXorZ = selectedBuilding.ShiftXorZ;
        // For larger footprints, the anchor is mirrored on one axis, alternating between x and z
        // through ShiftXorZ. Two turns in a row therefore flip x and then z, which together turn
        // the anchor by half a circle.
        if (!tempShiftXorZ)
        {
            if (selectedBuilding.Size != new Vector2(2f, 1f) && selectedBuilding.Size != new Vector2(1f, 2f))
            {
                tempRaycastAnchor = new Vector3(selectedBuilding.RayCastBaseAnchor.x * -1f, selectedBuilding.RayCastBaseAnchor.y, selectedBuilding.RayCastBaseAnchor.z);
            }
            else
            {
                tempRaycastAnchor = GetRayCastAnchorForTwoByOneBuildings(tempNeighbourCode[0]);
            }
            tempShiftXorZ = true;
        }
        else
        {
            if (selectedBuilding.Size != new Vector2(2f, 1f) && selectedBuilding.Size != new Vector2(1f, 2f))
            {
                tempRaycastAnchor = new Vector3(selectedBuilding.RayCastBaseAnchor.x, selectedBuilding.RayCastBaseAnchor.y, selectedBuilding.RayCastBaseAnchor.z * -1f);
            }
            else
            {
                tempRaycastAnchor = GetRayCastAnchorForTwoByOneBuildings(tempNeighbourCode[0]);
            }
            tempShiftXorZ = false;
        }

        if (!spawning)
            GridManagerV2.Instance.setCellsToFree(selectedBuilding.transform.position + selectedBuilding.RayCastBaseAnchor, selectedBuilding.NeighbourCode);

        //Check and store neighbourPositions and if valid set according built
        if (selectedBuilding.Size != new Vector2(2f, 1f) && selectedBuilding.Size != new Vector2(1f, 2f))
        {
            // A square footprint turns in place. A rectangle such as 3x2 lands on different cells,
            // so RotationHelper first looks for a nearby offset where the new footprint fits.
            if(selectedBuilding.Size.x != selectedBuilding.Size.y)
            {
                //Adjust position if building has a size that cannot be rotated over its center
                selectedBuilding.transform.position = RotationHelper(selectedBuilding.transform.position, tempRaycastAnchor, tempNeighbourCode);
            }
            if (GridManagerV2.Instance.ValidMove(selectedBuilding.transform.position + tempRaycastAnchor, tempNeighbourCode))
            {
                selectedBuilding.RayCastBaseAnchor = tempRaycastAnchor;
                selectedBuilding.NeighbourCode = tempNeighbourCode;
                selectedBuilding.ShiftXorZ = tempShiftXorZ;

                // Size is swapped only on success. For example, 3x2 becomes 2x3, which keeps the
                // arrows and later footprint checks matched to the new orientation.
                Vector2 size = selectedBuilding.Size;
                selectedBuilding.Size.x = size.y;
                selectedBuilding.Size.y = size.x;

                selectedBuilding.transform.Rotate(new Vector3(0, 90, 0));
                GridManagerV2.Instance.SetCellsToOccupied(selectedBuilding.transform.position + tempRaycastAnchor, tempNeighbourCode);
                SoundManager.PlayUISound("element_turn", 1f);
            }
            else
                GridManagerV2.Instance.SetCellsToOccupied(selectedBuilding.transform.position + selectedBuilding.RayCastBaseAnchor, selectedBuilding.NeighbourCode);
        }
        else
        {
            // A 2x1 building pivots around its current anchor point. -90 degrees about
            // Vector3.down is a clockwise turn seen from above, so the model visibly moves before
            // the check.
            selectedBuilding.transform.RotateAround(selectedBuilding.transform.position + selectedBuilding.RayCastBaseAnchor, Vector3.down, -90);

            //Adjust position of building to valid position
            selectedBuilding.transform.position = RotationHelper(selectedBuilding.transform.position, tempRaycastAnchor, tempNeighbourCode);

            if (GridManagerV2.Instance.ValidMove(selectedBuilding.transform.position + tempRaycastAnchor, tempNeighbourCode))
            {
                selectedBuilding.RayCastBaseAnchor = tempRaycastAnchor;
                selectedBuilding.NeighbourCode = tempNeighbourCode;
                selectedBuilding.ShiftXorZ = tempShiftXorZ;

                Vector2 size = selectedBuilding.Size;
                selectedBuilding.Size.x = size.y;
                selectedBuilding.Size.y = size.x;
                // The arrows were placed for the old Size. Destroying them makes
                // ShowSelectedBuilding rebuild them, because a destroyed object compares equal to
                // null in Unity.
                DestroySelectionArrows();

                GridManagerV2.Instance.SetCellsToOccupied(selectedBuilding.transform.position + tempRaycastAnchor, tempNeighbourCode);
                SoundManager.PlayUISound("element_turn", 1f);
            }
            else
            {
                // RotationHelper returns the position unchanged when no spot fits, so this branch
                // runs with the position it had before the search. The reverse turn only has to
                // undo the pivot.
                selectedBuilding.transform.RotateAround(selectedBuilding.transform.position + tempRaycastAnchor, Vector3.down, 90);
                GridManagerV2.Instance.SetCellsToOccupied(selectedBuilding.transform.position + selectedBuilding.RayCastBaseAnchor, selectedBuilding.NeighbourCode);
            }
        }
    }

    /// <summary>
    /// Scans offsets from -3 to +3 cells on x and z, x in the outer loop, and returns the first
    /// position whose footprint ValidMove accepts. Scan order decides, not distance: if both
    /// (-3,-3) and (0,0) fit, (-3,-3) is returned. When nothing fits, the input position is
    /// returned, and callers then fail their own ValidMove check.
    /// </summary>
    private Vector3 RotationHelper(Vector3 firstPosition, Vector3 tempRaycastAnchor, int[] tempNeighbourCode)
    {
        //Search valid space nearby
        for (int x = -3; x <= 3; x++)
        {
            for (int z = -3; z <= 3; z++)
            {
                if (GridManagerV2.Instance.ValidMove(firstPosition + tempRaycastAnchor + new Vector3(x * GridManagerV2.Instance.CellSize, 0f, z * GridManagerV2.Instance.CellSize), tempNeighbourCode))
                {
                    return firstPosition + new Vector3(x * GridManagerV2.Instance.CellSize, 0f, z * GridManagerV2.Instance.CellSize);
                }
            }
        }
        return firstPosition;
    }

    /// <summary>
    /// The mirror image of RotateBuildingClockwise, using the same free, test, and
    /// commit-or-restore sequence. The anchor mirroring follows ShiftXorZ in the opposite sense, so
    /// a clockwise turn followed by a counter-clockwise turn brings the anchor back.
    /// </summary>
    public void RotateBuildingCounterClockwise(bool spawning = false)
    {
        int[] tempNeighbourCode = new int[selectedBuilding.NeighbourCode.Length];
        for (int i = 0; i < tempNeighbourCode.Length; i++)
        {
            tempNeighbourCode[i] = selectedBuilding.NeighbourCode[i];
            // Adding 2 modulo 8 turns the codes the other way, with 0 mapped back to 8. 6 becomes
            // 8, 7 becomes 1, and 8 becomes 2.
            tempNeighbourCode[i] = (tempNeighbourCode[i] + 2) % 8;

            if (tempNeighbourCode[i] == 0)
                tempNeighbourCode[i] = 8;
        }

        Vector3 tempRaycastAnchor = selectedBuilding.RayCastBaseAnchor;
        bool tempShiftXorZ = selectedBuilding.ShiftXorZ;
        if (tempShiftXorZ)
        {
            if (selectedBuilding.Size != new Vector2(2f, 1f) && selectedBuilding.Size != new Vector2(1f, 2f))
            {
                tempRaycastAnchor = new Vector3(selectedBuilding.RayCastBaseAnchor.x * -1f, selectedBuilding.RayCastBaseAnchor.y, selectedBuilding.RayCastBaseAnchor.z);
            }
            else
            {
                tempRaycastAnchor = GetRayCastAnchorForTwoByOneBuildings(tempNeighbourCode[0]);
            }
            tempShiftXorZ = false;
        }
        else
        {
            if (selectedBuilding.Size != new Vector2(2f, 1f) && selectedBuilding.Size != new Vector2(1f, 2f))
            {
                tempRaycastAnchor = new Vector3(selectedBuilding.RayCastBaseAnchor.x, selectedBuilding.RayCastBaseAnchor.y, selectedBuilding.RayCastBaseAnchor.z * -1f);
            }
            else
            {
                tempRaycastAnchor = GetRayCastAnchorForTwoByOneBuildings(tempNeighbourCode[0]);
            }
            tempShiftXorZ = true;
        }

        if (!spawning)
            GridManagerV2.Instance.setCellsToFree(selectedBuilding.transform.position + selectedBuilding.RayCastBaseAnchor, selectedBuilding.NeighbourCode);

        //Check and store neighbourPositions and if valid set according built
        if (selectedBuilding.Size != new Vector2(2f, 1f) && selectedBuilding.Size != new Vector2(1f, 2f))
        {
            if (selectedBuilding.Size.x != selectedBuilding.Size.y)
            {
                //Adjust position if building has a size that cannot be rotated over its center
                selectedBuilding.transform.position = RotationHelper(selectedBuilding.transform.position, tempRaycastAnchor, tempNeighbourCode);
            }

            if (GridManagerV2.Instance.ValidMove(selectedBuilding.transform.position + tempRaycastAnchor, tempNeighbourCode))
            {
                selectedBuilding.RayCastBaseAnchor = tempRaycastAnchor;
                selectedBuilding.NeighbourCode = tempNeighbourCode;
                selectedBuilding.ShiftXorZ = tempShiftXorZ;

                Vector2 size = selectedBuilding.Size;
                selectedBuilding.Size.x = size.y;
                selectedBuilding.Size.y = size.x;

                selectedBuilding.transform.Rotate(new Vector3(0, -90, 0));
                GridManagerV2.Instance.SetCellsToOccupied(selectedBuilding.transform.position + tempRaycastAnchor, tempNeighbourCode);
                SoundManager.PlayUISound("element_turn", 1f);
            }
            else
                GridManagerV2.Instance.SetCellsToOccupied(selectedBuilding.transform.position + selectedBuilding.RayCastBaseAnchor, selectedBuilding.NeighbourCode);
        }
        else
        {
            // Here the pivot is the new anchor, whereas the clockwise path pivots around the old
            // one.
            selectedBuilding.transform.RotateAround(selectedBuilding.transform.position + tempRaycastAnchor, Vector3.down, 90);
            selectedBuilding.transform.position = RotationHelper(selectedBuilding.transform.position, tempRaycastAnchor, tempNeighbourCode);

            if (GridManagerV2.Instance.ValidMove(selectedBuilding.transform.position + tempRaycastAnchor, tempNeighbourCode))
            {
                selectedBuilding.RayCastBaseAnchor = tempRaycastAnchor;
                selectedBuilding.NeighbourCode = tempNeighbourCode;
                selectedBuilding.ShiftXorZ = tempShiftXorZ;

                Vector2 size = selectedBuilding.Size;
                selectedBuilding.Size.x = size.y;
                selectedBuilding.Size.y = size.x;

                DestroySelectionArrows();

                GridManagerV2.Instance.SetCellsToOccupied(selectedBuilding.transform.position + tempRaycastAnchor, tempNeighbourCode);
                SoundManager.PlayUISound("element_turn", 1f);
            }
            else
            {
                // The failure path pivots around the opposite point and adds a half turn. Together
                // these return the model from the trial rotation, while the old cells are
                // re-occupied as they were.
                selectedBuilding.transform.RotateAround(selectedBuilding.transform.position - tempRaycastAnchor, Vector3.down, 90);
                selectedBuilding.transform.Rotate(0, 180, 0);
                GridManagerV2.Instance.SetCellsToOccupied(selectedBuilding.transform.position + selectedBuilding.RayCastBaseAnchor, selectedBuilding.NeighbourCode);
            }
        }
    }

    /// <summary>
    /// Places a new 2x2 building, registers it, and selects it. The grid is marked starting from
    /// half a cell back in x and z (position minus (5, 0, 5)), which differs from SetBuilding's
    /// anchor-based origin.
    /// </summary>
    public void Set2x2Building(Vector3 position, GameObject newBuilding, int category)
    {
        newBuilding.transform.position = position;
        buildings.Add(newBuilding.GetComponent<BaseBuilding>());
        selectedBuilding = buildings[buildings.Count - 1];
        selectedBuilding.ShopCategory = category;

        GridManagerV2.Instance.SetCellsToOccupied(position - new Vector3(5f, 0f, 5f), newBuilding.GetComponent<BaseBuilding>().NeighbourCode);
        SpawnPlacementDust(newBuilding.GetComponent<BaseBuilding>());
        ZoomToNewBuilding(position);
    }

    /// <summary>
    /// The 3x3 variant marks the grid directly from the position. SpawnFoodBuilding also uses it
    /// for 1x1 buildings.
    /// </summary>
    public void Set3x3Building(Vector3 position, GameObject newBuilding, int category)
    {
        newBuilding.transform.position = position;
        buildings.Add(newBuilding.GetComponent<BaseBuilding>());
        selectedBuilding = buildings[buildings.Count - 1];
        selectedBuilding.ShopCategory = category;

        GridManagerV2.Instance.SetCellsToOccupied(position, newBuilding.GetComponent<BaseBuilding>().NeighbourCode);
        SpawnPlacementDust(newBuilding.GetComponent<BaseBuilding>());
        ZoomToNewBuilding(position);
    }

    /// <summary>
    /// The general placement: it marks the cells from position plus the prefab's RayCastBaseAnchor,
    /// then adds the dust effect and the camera move.
    /// </summary>
    public void SetBuilding(Vector3 position, GameObject newBuilding, int category)
    {
        newBuilding.transform.position = position;
        buildings.Add(newBuilding.GetComponent<BaseBuilding>());
        selectedBuilding = buildings[buildings.Count - 1];
        selectedBuilding.ShopCategory = category;

        GridManagerV2.Instance.SetCellsToOccupied(position + newBuilding.GetComponent<BaseBuilding>().RayCastBaseAnchor, newBuilding.GetComponent<BaseBuilding>().NeighbourCode);
        SpawnPlacementDust(newBuilding.GetComponent<BaseBuilding>());
        ZoomToNewBuilding(position);
    }

    /// <summary>
    /// Used when a free spot only fits the rotated footprint. The building is shifted by its anchor
    /// on x and z and then turned clockwise in spawning mode. That rotation marks the cells itself,
    /// and only if the rotated footprint is valid.
    /// </summary>
    public void SetBuildingAndRotate(Vector3 position, GameObject newBuilding, int category)
    {
        buildings.Add(newBuilding.GetComponent<BaseBuilding>());

        newBuilding.transform.position = position + new Vector3(buildings[buildings.Count - 1].RayCastBaseAnchor.x, 0, buildings[buildings.Count - 1].RayCastBaseAnchor.z);
        selectedBuilding = buildings[buildings.Count - 1];

        selectedBuilding.ShopCategory = category;
        RotateBuildingClockwise(true);
        SpawnPlacementDust(newBuilding.GetComponent<BaseBuilding>());
        ZoomToNewBuilding(position);
    }

    public void SpawnParkingSpace()
    {
        // FindFreeSpace returns one candidate per footprint shape, and a y of -10000 marks a slot
        // with no room. Index 3 is the 2x2 candidate, the same one SpawnDecoBuilding uses for 2x2.
        Vector3[] freeSpot = GridManagerV2.Instance.FindFreeSpace();
        GameObject newBuilding = Instantiate(CachedResources.Load("World/Customer/parkingSpace") as GameObject);
        if (freeSpot[3].y != -10000f)
        {
            SetBuilding(freeSpot[3], newBuilding, 0);
        }
        else
        {
            // With no room, the instance is destroyed before it joins the list, so the grid and
            // the customer manager never see it.
            Destroy(newBuilding);
            return;
        }

        newBuilding.GetComponent<BaseBuilding>().UniqueBuildingID = GenerateProductionID();
        newBuilding.GetComponent<BaseBuilding>().UpgradeLevel = 1;
        CustomerManager.AddParkingSpace(newBuilding.GetComponent<BaseBuilding>());
    }

    /// <summary>
    /// Places the enclosure without marking cells. RotateBuildingClockwise(true) does that after
    /// turning it onto the x axis.
    /// </summary>
    public void Set6x4AlignedToX(Vector3 position, GameObject newBuilding, int category)
    {
        buildings.Add(newBuilding.GetComponent<BaseBuilding>());
        newBuilding.transform.position = position;
        selectedBuilding = buildings[buildings.Count - 1];
        selectedBuilding.ShopCategory = category;
        RotateBuildingClockwise(true);
        SpawnPlacementDust(newBuilding.GetComponent<BaseBuilding>());
        ZoomToNewBuilding(position);
    }

    /// <summary>
    /// Enters building mode and shows the placement grid. With showSelectedBuilding, the arrow
    /// coroutine takes over the input hooks. Without it, only the zoom-on-click hook is removed, so
    /// taps don't open production windows while the mode is on.
    /// </summary>
    public void SetBuildingManagerActive(bool showSelectedBuilding = true, GUIBuildingModusOverlay overlay = null)
    {
        CurrentState = BuildingManagerState.active;
        GridManagerV2.Instance.SetPlacementMeshVisible();
        if (showSelectedBuilding)
        {
            StartCoroutine(ShowSelectedBuilding());
        }
        else
        {
            InputManager.Click -= Instance.ZoomToFoodProductionBuilding;
            CustomerManager.allowedToZoom = false;
        }
        if (overlay != null)
            buildingModusOverlay = overlay;
    }

    /// <summary>
    /// Setting the state to free ends the ShowSelectedBuilding loop on its next frame, and that
    /// loop does the final unhooking. The zoom handler is removed before it is added so that it is
    /// never subscribed twice.
    /// </summary>
    public void SetBuildingManagerInactive()
    {
        CurrentState = BuildingManagerState.free;
        GridManagerV2.Instance.SetPlacementMeshInvisible();

        InputManager.Click -= Instance.ZoomToFoodProductionBuilding;
        InputManager.Click += Instance.ZoomToFoodProductionBuilding;
        CustomerManager.allowedToZoom = true;
    }

    /// <summary>
    /// Z-aligned enclosures keep the prefab orientation and are marked from half a cell back, like
    /// Set2x2Building. Unlike the other setters, this one spawns no placement dust.
    /// </summary>
    public void Sets6x4AlignedToZ(Vector3 position, GameObject newBuilding, int category)
    {
        buildings.Add(newBuilding.GetComponent<BaseBuilding>());
        newBuilding.transform.position = position;
        selectedBuilding = buildings[buildings.Count - 1];
        selectedBuilding.ShopCategory = category;

        GridManagerV2.Instance.SetCellsToOccupied(position - new Vector3(5f, 0f, 5f), newBuilding.GetComponent<BaseBuilding>().NeighbourCode);
        ZoomToNewBuilding(position);
    }

    /// <summary>
    /// Routes a purchase by shop category: 0 for enclosures or parking (id 0), 1 for food, 2 for
    /// production, 3 for deco. Every call, even one whose placement failed, ends with the
    /// hard-quest update {2, id} and one buildBuildings achievement count.
    /// </summary>
    public void SpawnBuilding(int category, Vector2 size, int id)
    {
        switch (category)
        {
            case 0:
                FellieEnclosure fellieEnclosure;
                if (id != 0)
                {
                    fellieEnclosure = SpawnFellieBuilding(category, null, true, id);
                    // Only real enclosures report the {1, id} hard-quest condition. The
                    // parking-space path returns a null enclosure and skips both this update and
                    // the FellieManager registration.
                    int[] condition = { 1, id };
                    QuestManager.UpdateHardQuests(condition);
                }
                else
                {
                    fellieEnclosure = SpawnFellieBuilding(category, null, false, 0);
                }
                if (fellieEnclosure != null)
                {
                    FellieManager.AddEnclosure(fellieEnclosure, fellieEnclosure.Data, false);
                }
                break;
            case 1:
                SpawnFoodBuilding(size, id, category);
                break;
            case 2:
                SpawnProductionBuilding(size, id, category);
                break;
            case 3:
                SpawnDecoBuilding(size, id, category);
                break;
            default:
                break;
        }
        {
            int[] condition = { 2, id };
            QuestManager.UpdateHardQuests(condition);
        }
        AchievementManager.CountUpAchievementAndCheckOnFullfillment(AchievementManager.TaskType.buildBuildings, 1);
    }

    /// <summary>
    /// Spawns the dust effect at the building's position. The method keeps no reference to it, so
    /// its lifetime is left to the prefab.
    /// </summary>
    private void SpawnPlacementDust(BaseBuilding building)
    {
        GameObject placementDust = Instantiate(CachedResources.Load("UI/World Space/PlacementDust") as GameObject);
        placementDust.transform.position = building.transform.position;
    }

    /// <summary>
    /// Moves the camera so that the new building lands where the screen centre meets the floor,
    /// keeping the camera's height and rotation. If the centre ray hits the floor at (10, 0, 20)
    /// and the building is at (30, 0, 20), the camera shifts by +20 on x. It is skipped during
    /// loading.
    /// </summary>
    public void ZoomToNewBuilding(Vector3 position)
    {
        if (!doneLoading)
            return;
        Ray camRay = Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
        RaycastHit floorHit;
        Physics.Raycast(camRay, out floorHit, 10000f, FloorLayer);
        Vector3 moveTo = position - floorHit.point;
        Vector3 newPosition = CameraManager.Instance.transform.position + moveTo;
        newPosition.y = CameraManager.Instance.transform.position.y;

        Quaternion newRotation = CameraManager.Instance.transform.rotation;
        CameraManager.MoveToPoint(newPosition, newRotation, 1f, true, 55f, true);
    }

    /// <summary>
    /// Plants a dragged field only into the building whose window is open, and only into an empty
    /// slot. The field model is parented to the building at the child transform with the slot's
    /// index.
    /// </summary>
    public void SpawnFieldFromDrag(BaseBuilding building, int childIndex, int newFieldID)
    {
        if (building == selectedProductionBuilding)
        {
            if (building.FieldIDs[childIndex] == -1)
            {
                GameObject newField = Instantiate(CachedResources.Load("World/Food/Building" + newFieldID) as GameObject, building.transform.GetChild(childIndex).transform.position, Quaternion.identity, building.transform);
                building.FieldIDs[childIndex] = newFieldID;
                building.Fields[childIndex] = newField;
            }
        }
    }

    /// <summary>
    /// Plants into the first empty slot, if there is one, and plays the wobble animation and
    /// seeding sound. When every slot is taken, nothing happens.
    /// </summary>
    public void SpawnFieldInNextFreeField(BaseBuilding building, int newFieldID)
    {
        int slot = FindFreeField(building);
        if (slot >= 0)
        {
            GameObject newField = Instantiate(CachedResources.Load("World/Food/Building" + newFieldID) as GameObject, building.transform.GetChild(slot).transform.position, Quaternion.identity, building.transform);
            building.FieldIDs[slot] = newFieldID;
            building.Fields[slot] = newField;
            newField.GetComponent<Animator>().Play("Wobble");
            SoundManager.PlayWorldSound(newField, "seeding", 0f, 1f);
        }
    }

    /// <summary>
    /// Exchanges the field model in a slot for its variant 300 IDs higher. IDs above 600 are
    /// wrapped by keeping the last two digits plus 300: 101 becomes 401, and 401 gives 701, which
    /// becomes 301. DestroyImmediate frees the old model before the replacement is created in the
    /// same frame.
    /// </summary>
    public void SwapField(BaseBuilding building, int fieldIndex)
    {
        if (building.FieldIDs[fieldIndex] == -1)
            return;
        DestroyImmediate(building.Fields[fieldIndex]);

        int newFieldID = building.FieldIDs[fieldIndex] + 300;
        if (newFieldID > 600)
            newFieldID = (newFieldID % 100) + 300;

        building.FieldIDs[fieldIndex] = newFieldID;
        GameObject newField = Instantiate(CachedResources.Load("World/Food/Building" + newFieldID) as GameObject, building.transform);
        newField.transform.position = building.transform.GetChild(fieldIndex).transform.position;
        building.Fields[fieldIndex] = newField;

        // Models above ID 300 run the blowingWind animation. SpawnFields applies the same rule
        // when it restores them.
        newField.GetComponent<Animator>().SetBool("blowingWind", true);
        SoundManager.PlayWorldSound(newField, "farm-stuff", 0f, 1f);
    }

    /// <summary>
    /// Each event handler is removed before it is added, so a second Awake cannot subscribe it
    /// twice. The building list is static, and recreating it here drops any entries left from a
    /// previous instance.
    /// </summary>
    private void Awake()
    {
        Instance = this;
        buildings = new List<BaseBuilding>();
        highestProductionID = 0;
        GameManager.OnInitialized -= InitializeBuildings;
        GameManager.OnInitialized += InitializeBuildings;
        GridManagerV2.OnGridLoaded -= StartLoading;
        GridManagerV2.OnGridLoaded += StartLoading;
        InputManager.Click -= ZoomToFoodProductionBuilding;
        InputManager.Click += ZoomToFoodProductionBuilding;
        InputManager.Release -= OpenStorage;
        InputManager.Release += OpenStorage;
    }

    /// <summary>
    /// Copies the persisted state of one building into a save record. Arrays such as
    /// ProductionSlots and NeighbourCode are assigned by reference, so the record reflects the live
    /// arrays until it is serialized. FieldIDs are stored only for building 22, the multi-field
    /// building that SpawnFields rebuilds on load.
    /// </summary>
    private BuildingData GenerateBuildingData(BaseBuilding building)
    {
        BuildingData buildingData = new BuildingData();
        buildingData.Position = building.transform.position;
        buildingData.Rotation = building.transform.rotation;
        buildingData.RayCastBaseAnchor = building.RayCastBaseAnchor;
        buildingData.ShiftXorZ = building.ShiftXorZ;
        buildingData.NeighbourCode = building.NeighbourCode;
        buildingData.Broken = building.Broken;
        buildingData.BuildingID = building.BuildingID;
        buildingData.ShopCategory = building.ShopCategory;
        buildingData.ProductionSlots = building.ProductionSlots;
        buildingData.ProductionBuildingID = building.UniqueBuildingID;
        buildingData.UpgradeLevel = building.UpgradeLevel;
        buildingData.Moveable = building.Moveable;
        buildingData.Size = building.Size;
        if (building.BuildingID == 22)
        {
            buildingData.FieldIDs = building.FieldIDs;
        }
        if (building.producedResources != null)
        {
            buildingData.ProducedResources = building.producedResources;
        }
        return buildingData;
    }

    /// <summary>
    /// Post-increment: it returns the current value, then raises it. After loading IDs 0, 4 and 2,
    /// highestProductionID is 5, so the next call returns 5 and leaves 6.
    /// </summary>
    public uint GenerateProductionID()
    {
        return highestProductionID++;
    }

    /// <summary>
    /// Runs when GameManager finishes initializing. Disabling ExtensionButtonHelper on the loaded
    /// prefab means every arrow copied from it by Instantiate starts with that helper off.
    /// </summary>
    private void InitializeBuildings()
    {
        selectedBuildingArrow = (CachedResources.Load("UI/World Space/Extension Button") as GameObject);
        selectedBuildingArrow.GetComponent<ExtensionButtonHelper>().enabled = false;
        selectedBuildingArrows = new GameObject[4];
        BuildingData = ConfigManager.GetBuildings();
    }

    private void StartLoading()
    {
        LoadBuildings();
    }

    /// <summary>
    /// Restores buildings from the backend module's copy of the "buildings" key instead of the
    /// local save. An empty or missing value leaves the list untouched and does not raise
    /// OnBuildingsLoaded. The restore steps mirror LoadBuildings.
    /// </summary>
    private void LoadBuildingsFromServer()
    {
        string savedData = ModuleManager.GetModule<Alvario.Modules.SaveLoad.BackendModule>().GetSavedData("buildings");
        Debug.Log(savedData);
        if (string.IsNullOrEmpty(savedData))
            return;
        var savedBuildings = JsonConvert.DeserializeObject<Dictionary<int, BuildingData>>(savedData);
        // Records are looked up by the keys 0 to Count-1 that GetBuildingDataSave writes. A
        // dictionary with a gap in its keys would make the lookup throw KeyNotFoundException.
        for (int i = 0; i < savedBuildings.Count; i++)
        {
            var data = savedBuildings[i];
            int buildingID = data.BuildingID;
            Vector2 size = data.Size;
            GameObject newBuilding;
            if ((newBuilding = SpawnSavedBuilding(size, buildingID, data.ShopCategory)) != null)
            {
                newBuilding.transform.position = data.Position;
                newBuilding.transform.rotation = data.Rotation;
                BaseBuilding building = newBuilding.GetComponent<BaseBuilding>();
                building.BuildingID = data.BuildingID;
                building.RayCastBaseAnchor = data.RayCastBaseAnchor;
                building.ShiftXorZ = data.ShiftXorZ;
                building.NeighbourCode = data.NeighbourCode;
                building.Broken = data.Broken;
                building.ShopCategory = data.ShopCategory;
                building.ProductionSlots = data.ProductionSlots;
                building.UniqueBuildingID = data.ProductionBuildingID;
                building.UpgradeLevel = data.UpgradeLevel;
                building.Moveable = data.Moveable;
                building.Size = data.Size;
                if (highestProductionID <= data.ProductionBuildingID)
                {
                    highestProductionID = data.ProductionBuildingID + 1;
                }
                if (data.BuildingID == 22)
                {
                    building.FieldIDs = data.FieldIDs;
                    SpawnFields(building);
                }
                else if (data.BuildingID == 0)
                {
                    CustomerManager.AddParkingSpace(building);
                    if (GameManager.LowEndDevice)
                    {
                        var ps = building.transform.Find("Particle System");
                        if (ps != null)
                        {
                            var em = ps.GetComponent<ParticleSystem>().emission;
                            // On low-end devices, the parking particle system is left with no
                            // bursts instead of being removed. The null check allows for prefabs
                            // that lack that child.
                            em.SetBursts(new ParticleSystem.Burst[0]);
                        }
                    }
                }
                else if (data.BuildingID == 100)
                {
                    Storage = building;
                }
                else if (data.BuildingID == 102)
                {
                    FellieStorage = building;
                }
                if (data.ProducedResources != null)
                {
                    building.producedResources = data.ProducedResources;
                }
                if (ConfigManager.GetBuilding(data.BuildingID).BUILDING_TYPE == "production")
                {
                    newBuilding.transform.Find("IdleParticles").gameObject.SetActive(true);
                }
                buildings.Add(building);
            }
        }
        if (OnBuildingsLoaded != null)
        {
            doneLoading = true;
            OnBuildingsLoaded();
        }
    }

    /// <summary>
    /// Rebuilds the building list from the local save, or places the three starting buildings when
    /// there is no save. Records whose shop category gives no prefab are skipped. The rest are set
    /// from the saved fields, raise highestProductionID, and get the per-ID setup for fields,
    /// parking, Storage and FellieStorage before joining the list.
    /// </summary>
    private void LoadBuildings()
    {
        buildings.Clear();
        if (SaveManager.Module.Get<string>("buildings") != null)
        {
            var savedBuildings = JsonConvert.DeserializeObject<Dictionary<int, BuildingData>>(SaveManager.Module.Get<string>("buildings"));
            for (int i = 0; i < savedBuildings.Count; i++)
            {
                var data = savedBuildings[i];
                int buildingID = data.BuildingID;
                Vector2 size = data.Size;
                GameObject newBuilding;
                if ((newBuilding = SpawnSavedBuilding(size, buildingID, data.ShopCategory)) != null)
                {
                    newBuilding.transform.position = data.Position;
                    newBuilding.transform.rotation = data.Rotation;
                    BaseBuilding building = newBuilding.GetComponent<BaseBuilding>();
                    building.BuildingID = data.BuildingID;
                    building.RayCastBaseAnchor = data.RayCastBaseAnchor;
                    building.ShiftXorZ = data.ShiftXorZ;
                    building.NeighbourCode = data.NeighbourCode;
                    building.Broken = data.Broken;
                    building.ShopCategory = data.ShopCategory;
                    building.ProductionSlots = data.ProductionSlots;
                    building.UniqueBuildingID = data.ProductionBuildingID;
                    building.UpgradeLevel = data.UpgradeLevel;
                    building.Moveable = data.Moveable;
                    building.Size = data.Size;
                    // Keeps highestProductionID above every loaded unique ID. With saved IDs 3 and
                    // 7, it ends at 8.
                    if (highestProductionID <= data.ProductionBuildingID)
                    {
                        highestProductionID = data.ProductionBuildingID + 1;
                    }
                    if (data.BuildingID == 22)
                    {
                        building.FieldIDs = data.FieldIDs;
                        SpawnFields(building);
                    }
                    else if (data.BuildingID == 0)
                    {
                        CustomerManager.AddParkingSpace(building);
                        if (GameManager.LowEndDevice)
                        {
                            var ps = building.transform.Find("Particle System");
                            //might otherwise crash with new parking space particle
                            if (ps != null)
                            {
                                var em = ps.GetComponent<ParticleSystem>().emission;
                                em.SetBursts(new ParticleSystem.Burst[0]);
                            }
                        }
                    }
                    else if (data.BuildingID == 100)
                    {
                        Storage = building;
                    }
                    else if (data.BuildingID == 102)
                    {
                        FellieStorage = building;
                    }
                    if (data.ProducedResources != null)
                    {
                        building.producedResources = data.ProducedResources;
                    }
                    // Production-type prefabs are expected to carry an IdleParticles child.
                    // transform.Find returns null when that child is missing, and reading
                    // gameObject on it then throws.
                    if (ConfigManager.GetBuilding(data.BuildingID).BUILDING_TYPE == "production")
                    {
                        newBuilding.transform.Find("IdleParticles").gameObject.SetActive(true);
                    }
                    buildings.Add(building);
                }
            }
        }
        else
        {
            SpawnBasicBuildings();
        }
        if (OnBuildingsLoaded != null)
        {
            doneLoading = true;
            OnBuildingsLoaded();
        }
    }

    /// <summary>
    /// A Move handler used while dragging. Over the grid, the building snaps to the cell under the
    /// pointer and colours its base by ValidMove, and readyToBePlaced records the result for
    /// PlaceBuilding. Off the grid but over the floor, it floats at the hit point and counts as not
    /// placeable.
    /// </summary>
    private void MoveBuilding(Vector3 mousePosition)
    {
        if (PickedUpBuilding == null)
            return;
        mouseRay = Camera.main.ScreenPointToRay(mousePosition);

        if (Physics.Raycast(mouseRay, out hit, 1000f, GridLayer) && hit.collider.tag != "extensionButton")
        {
            PickedUpBuilding.transform.position = GridManagerV2.Instance.getBasePosition(hit.point) + PickedUpBuilding.RayCastBaseAnchor;
            //Check footprint before adding the building
            PickedUpBuilding.ColorBaseAccordingToCellFreedom(readyToBePlaced = GridManagerV2.Instance.ValidMove(PickedUpBuilding.transform.position + PickedUpBuilding.RayCastBaseAnchor, PickedUpBuilding.NeighbourCode));
        }
        else if (Physics.Raycast(mouseRay, out hit, 1000f, FloorLayer))
        {
            // The building is raised 5 above its anchor height so that a footprint hanging off the
            // grid still shows above the floor.
            PickedUpBuilding.transform.position = hit.point + new Vector3(0, PickedUpBuilding.RayCastBaseAnchor.y + 5f, 0);
            PickedUpBuilding.ColorBaseAccordingToCellFreedom(false);
            readyToBePlaced = false;
        }

        // Follow building if mouse pointer is close to screen edges
        if (IsMouseAtCloseToScreenEdge(mousePosition, 0.15f))
        {
            if (!CameraManager.IsFollowing)
            {
                float distanceBuildingAndCameraTransform = Vector3.Distance(PickedUpBuilding.transform.position, CameraManager.Instance.transform.position);
                float curCamHeight = CameraManager.Instance.transform.position.y;
                CameraManager.FollowTarget(PickedUpBuilding.transform, distanceBuildingAndCameraTransform, curCamHeight, 2, true);
            }
        }
        else if (CameraManager.IsFollowing)
        {
            CameraManager.StopFollowing();
        }

    }

    /// <summary>
    /// Converts the pointer to viewport space, 0 to 1 on each axis, so that the threshold is a
    /// fraction of the screen regardless of resolution.
    /// </summary>
    private bool IsMouseAtCloseToScreenEdge(Vector3 mousePosition, float thresholdPercentage)
    {
        Vector3 viewport = Camera.main.ScreenToViewportPoint(mousePosition);
        if (viewport.x < thresholdPercentage || viewport.y < thresholdPercentage || viewport.x > 1f - thresholdPercentage || viewport.y > 1f - thresholdPercentage)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Clears the shared config and building lists, since both are static and would otherwise
    /// outlive this component, and unhooks the events subscribed in Awake. The building-mode
    /// handlers are unhooked by the ShowSelectedBuilding loop instead.
    /// </summary>
    private void OnDisable()
    {
        if(BuildingData != null)
            BuildingData.Clear();
        buildings.Clear();
        
        GameManager.OnInitialized -= InitializeBuildings;
        GridManagerV2.OnGridLoaded -= StartLoading;
        InputManager.Click -= ZoomToFoodProductionBuilding;

        InputManager.Release -= OpenStorage;
    }

    /// <summary>
    /// A Release handler that opens the storage window for a tapped Storage or FellieStorage
    /// building. It is ignored in building mode. NoZooming works as a one-shot block: it swallows
    /// one release and is reset here.
    /// </summary>
    void OpenStorage(Vector3 mousePosition)
    {
        if (CurrentState == BuildingManagerState.active || InputManager.NoZooming)
        {
            InputManager.NoZooming = false;
            return;
        }

        mouseRay = CameraManager.GameCamera.ScreenPointToRay(mousePosition);

        if (Physics.Raycast(mouseRay, out hit, 1000f, BuildingLayer))
        {
            if (hit.collider.tag == "Storage" || hit.collider.tag == "FellieStorage")
            {
                var window = WindowManager.OpenWindow<GUIStorageWindow>(true, false, true, false, false, true);
                if (window == null)
                    return;
                // Building 100 opens the window with food items; any other storage opens it with
                // product items.
                if (hit.collider.GetComponent<BaseBuilding>().BuildingID == 100)
                {
                    window.SpawnFoodItems();
                }
                else
                {
                    window.SpawnProductItems();
                }
            }
        }
    }

    /// <summary>
    /// Drops the dragged building. It must be over the grid and have been valid during the last
    /// move; it is then re-snapped at ground level (the anchor's y removed) and checked again. On
    /// any failure, it returns to lastValidPosition, and since TakeBuilding freed those cells,
    /// re-occupying them restores the grid. The drop ends the drag: readyToBePlaced is reset and
    /// PickedUpBuilding cleared.
    /// </summary>
    private void PlaceBuilding(Vector3 mousePosition)
    {
        if (PickedUpBuilding == null)
            return;

        CameraManager.StopFollowing();
        mouseRay = Camera.main.ScreenPointToRay(mousePosition);
        if (Physics.Raycast(mouseRay, out hit, 1000f, GridLayer) && readyToBePlaced && hit.collider.tag != "extensionButton")
        {
            PickedUpBuilding.transform.position = GridManagerV2.Instance.getBasePosition(hit.point) + PickedUpBuilding.RayCastBaseAnchor + new Vector3(0f, -PickedUpBuilding.RayCastBaseAnchor.y, 0f);
            //Check footprint before adding the building
            if ((readyToBePlaced = GridManagerV2.Instance.ValidMove(PickedUpBuilding.transform.position + PickedUpBuilding.RayCastBaseAnchor, PickedUpBuilding.NeighbourCode)))
            {
                GridManagerV2.Instance.SetCellsToOccupied(PickedUpBuilding.transform.position + PickedUpBuilding.RayCastBaseAnchor, PickedUpBuilding.NeighbourCode);
                PickedUpBuilding.HideColorMesh();
            }
            else
            {
                PickedUpBuilding.transform.position = lastValidPosition;
                GridManagerV2.Instance.SetCellsToOccupied(PickedUpBuilding.transform.position + PickedUpBuilding.RayCastBaseAnchor, PickedUpBuilding.NeighbourCode);
                PickedUpBuilding.HideColorMesh();
            }
        }
        else
        {
            PickedUpBuilding.transform.position = lastValidPosition;
            GridManagerV2.Instance.SetCellsToOccupied(PickedUpBuilding.transform.position + PickedUpBuilding.RayCastBaseAnchor, PickedUpBuilding.NeighbourCode);
            PickedUpBuilding.HideColorMesh();
        }
        // selectedBuilding is the same object as PickedUpBuilding here, because TakeBuilding sets
        // both together.
        SpawnPlacementDust(selectedBuilding);
        SoundManager.PlayUISound("element_dropdown", 1f);
        if (ConfigManager.GetBuilding(selectedBuilding.BuildingID).BUILDING_TYPE == "decoration")
        {
            if (DecoManager.Instance.IsDecoCurrentlyRunning(selectedBuilding))
                DecoManager.Instance.ActivateParticleAndOrAnimation(selectedBuilding);
        }
        gotBuilding = false;
        readyToBePlaced = false;
        if (PickedUpBuilding.shadowOrUnderground != null)
        {
            PickedUpBuilding.shadowOrUnderground.SetActive(true);
        }
        PickedUpBuilding = null;

    }

    /// <summary>
    /// Builds the save map with keys 0 to n-1 in list order, the exact key layout that the loaders
    /// read back by index.
    /// </summary>
    public Dictionary<int, BuildingData> GetBuildingDataSave()
    {
        Dictionary<int, BuildingData> saveData = new Dictionary<int, BuildingData>();

        for (int i = 0; i < buildings.Count; i++)
        {
            saveData.Add(i, GenerateBuildingData(buildings[i]));
        }

        return saveData;
    }

    /// <summary>
    /// Writes an already built map under the "buildings" key. GetBuildingDataSave followed by this
    /// call stores the same JSON as SaveBuildings.
    /// </summary>
    public void SerializeBuildingSave(Dictionary<int, BuildingData> data)
    {
        SaveManager.Module.Set("buildings", JsonConvert.SerializeObject(data));
    }

    /// <summary>
    /// Builds and stores the save in one step, with the same keys and records as
    /// GetBuildingDataSave.
    /// </summary>
    public void SaveBuildings()
    {
        Dictionary<int, BuildingData> saveData = new Dictionary<int, BuildingData>();

        for (int i = 0; i < buildings.Count; i++)
        {
            saveData.Add(i, GenerateBuildingData(buildings[i]));
        }

        SaveManager.Module.Set("buildings", JsonConvert.SerializeObject(saveData));
    }

    private void ActivateBuildingPlacementMeshHeightCoroutine(BaseBuilding newBuilding, BaseBuilding oldBuilding = null)
    {
        StartCoroutine(SetDynamicPlacementMeshHeight(newBuilding));
        if (oldBuilding != null)
        {
            StopCoroutine(SetDynamicPlacementMeshHeight(oldBuilding));
        }
    }

    /// <summary>
    /// Each frame, it casts down from 45 units above the building onto the non-building layer and
    /// keeps the placement mesh 0.1 above the hit, so the mesh follows the ground under a dragged
    /// building. The loop ends when the building is destroyed, because Unity's overloaded null
    /// check turns true. It requires a child named "BuildingPlacementMesh(Clone)".
    /// </summary>
    private IEnumerator SetDynamicPlacementMeshHeight(BaseBuilding building)
    {
        GameObject mesh = building.transform.Find("BuildingPlacementMesh(Clone)").gameObject;
        Vector3 rayCastBaseShift = new Vector3(0, 45, 0);
        Vector3 meshShift = new Vector3(0, 0.1f, 0);

        while (true)
        {
            if (building == null)
            {
                //Selected building no longer exists, stop this coroutine
                yield break;
            }
            else
            {
                RaycastHit meshHit;
                if (Physics.Raycast(building.transform.position + rayCastBaseShift, Vector3.down, out meshHit, 1000f, NonBuildingLayer))
                {
                    mesh.transform.position = meshHit.point + meshShift;
                }
            }
            yield return null;
        }
    }

    /// <summary>
    /// Looks for another building of the same type, or with the given ID when id is set, that has a
    /// free slot (0). It returns false at once if the building still has a slot in state 3, and
    /// also when it is the only one of its kind. The search includes the building itself, so it can
    /// be returned as goToBuilding when one of its own slots is 0.
    /// </summary>
    public bool IsThereAnotherFreeProductionInSameBuildingType(BaseBuilding building, out BaseBuilding goToBuilding, int id = -1)
    {
        for (int i = 0; i < building.ProductionSlots.Length; i++)
        {
            if (building.ProductionSlots[i] == 3)
            {
                goToBuilding = null;
                return false;
            }
        }

        var list = GetBuildingsOfType(ConfigManager.GetBuilding(building.BuildingID).BUILDING_TYPE, id);
        if(list.Count == 1)
        {
            //Only one building left
            goToBuilding = null;
            return false;
        }

        for (int i = 0; i < list.Count; i++)
        {
            BaseBuilding b = list[i];
            for (int j = 0; j < b.ProductionSlots.Length; j++)
            {
                if (b.ProductionSlots[j] == 0)
                {
                    //Found another free building slot
                    goToBuilding = b;
                    return true;
                }
            }
        }

        goToBuilding = null;
        return false;
    }

    /// <summary>
    /// Returns true at the first slot in state 0. slotToUpgrade holds the first state-3 slot seen
    /// before the scan stops, or -1. {3, 0} gives true with slot 0, {1, 3, 3} gives false with slot
    /// 1, and {0, 3} gives true with -1.
    /// </summary>
    public bool AreThereFreeProductionSlots(BaseBuilding building, out int slotToUpgrade)
    {
        slotToUpgrade = -1;
        for (int i = 0; i < building.ProductionSlots.Length; i++)
        {
            if (building.ProductionSlots[i] == 0)
            {
                return true;
            }
            if(building.ProductionSlots[i] == 3 && slotToUpgrade == -1)
            {
                slotToUpgrade = i;
            }
        }
        return false;
    }

    /// <summary>
    /// Runs for the whole of building mode. It hooks the drag handlers and the obstacle click in
    /// place of the zoom click. Each frame it follows the selection, and when the selection
    /// changes, it rebuilds the arrows, moves the placement-mesh tracking to the new building, and
    /// refreshes the overlay's destroy button. When the state leaves active, it cleans up and
    /// restores the zoom click.
    /// </summary>
    private IEnumerator ShowSelectedBuilding()
    {
        float startTime = Time.time;
        float timeElapsed = 0f;
        float duration = 1f;

        // Half a cell, so that Size times cellSize reaches from the centre to the footprint edge.
        // A 2-cell-wide building with 10-unit cells puts the arrows 10 out.
        cellSize = GridManagerV2.Instance.CellSize / 2f;

        bool backAndForth = false;

        InputManager.Press -= Instance.TakeBuilding;
        InputManager.Press += Instance.TakeBuilding;
        InputManager.Move -= Instance.MoveBuilding;
        InputManager.Move += Instance.MoveBuilding;
        InputManager.Release -= Instance.PlaceBuilding;
        InputManager.Release += Instance.PlaceBuilding;
        InputManager.Click -= OpenObstacleDestructionWindow;
        InputManager.Click += OpenObstacleDestructionWindow;
        InputManager.Click -= Instance.ZoomToFoodProductionBuilding;

        while (CurrentState == BuildingManagerState.active)
        {
            if (selectedBuilding != null)
            {
                if (selectedBuilding != lastSelectedBuilding)
                {
                    DestroySelectionArrows();
                    ActivateBuildingPlacementMeshHeightCoroutine(selectedBuilding, lastSelectedBuilding);
                    if (buildingModusOverlay != null)
                    {
                        buildingModusOverlay.CheckForDestructability();
                    }
                }

                // normalisedTime goes from 0 to 1 over one second. Each leg of the animation
                // restarts the clock, so the arrows swing out and back in a two-second cycle.
                timeElapsed = Time.time - startTime;
                float normalisedTime = Mathf.Clamp(timeElapsed / duration, 0f, 1f);

                if (selectedBuildingArrows[0] != null)
                {
                    if (backAndForth)
                    {
                        // Arrows move between 1.2 and 1.6 times the half-extent. With cellSize 5
                        // and Size.x 2, the +x arrow slides between 12 and 16 units from the
                        // centre, 3 units up.
                        selectedBuildingArrows[0].transform.position = Vector3.Lerp(selectedBuilding.transform.position + new Vector3(selectedBuilding.Size.x * 1.2f * cellSize, 3f, 0f), selectedBuilding.transform.position + new Vector3(selectedBuilding.Size.x * 1.6f * cellSize, 3f, 0f), normalisedTime);
                        selectedBuildingArrows[1].transform.position = Vector3.Lerp(selectedBuilding.transform.position + new Vector3(0f, 3f, selectedBuilding.Size.y * 1.2f * cellSize), selectedBuilding.transform.position + new Vector3(0f, 3f, selectedBuilding.Size.y * 1.6f * cellSize), normalisedTime);
                        selectedBuildingArrows[2].transform.position = Vector3.Lerp(selectedBuilding.transform.position + new Vector3(-selectedBuilding.Size.x * 1.2f * cellSize, 3f, 0f), selectedBuilding.transform.position + new Vector3(-selectedBuilding.Size.x * 1.6f * cellSize, 3f, 0f), normalisedTime);
                        selectedBuildingArrows[3].transform.position = Vector3.Lerp(selectedBuilding.transform.position + new Vector3(0f, 3f, -selectedBuilding.Size.y * 1.2f * cellSize), selectedBuilding.transform.position + new Vector3(0f, 3f, -selectedBuilding.Size.y * 1.6f * cellSize), normalisedTime);

                        if (normalisedTime >= 1f)
                        {
                            startTime = Time.time;
                            backAndForth = false;
                        }
                    }
                    else
                    {
                        selectedBuildingArrows[0].transform.position = Vector3.Lerp(selectedBuilding.transform.position + new Vector3(selectedBuilding.Size.x * 1.2f * cellSize, 3f, 0f), selectedBuilding.transform.position + new Vector3(selectedBuilding.Size.x * 1.6f * cellSize, 3f, 0f), 1f - normalisedTime);
                        selectedBuildingArrows[1].transform.position = Vector3.Lerp(selectedBuilding.transform.position + new Vector3(0f, 3f, selectedBuilding.Size.y * 1.2f * cellSize), selectedBuilding.transform.position + new Vector3(0f, 3f, selectedBuilding.Size.y * 1.6f * cellSize), 1f - normalisedTime);
                        selectedBuildingArrows[2].transform.position = Vector3.Lerp(selectedBuilding.transform.position + new Vector3(-selectedBuilding.Size.x * 1.2f * cellSize, 3f, 0f), selectedBuilding.transform.position + new Vector3(-selectedBuilding.Size.x * 1.6f * cellSize, 3f, 0f), 1f - normalisedTime);
                        selectedBuildingArrows[3].transform.position = Vector3.Lerp(selectedBuilding.transform.position + new Vector3(0f, 3f, -selectedBuilding.Size.y * 1.2f * cellSize), selectedBuilding.transform.position + new Vector3(0f, 3f, -selectedBuilding.Size.y * 1.6f * cellSize), 1f - normalisedTime);

                        if (1f - normalisedTime <= 0f)
                        {
                            startTime = Time.time;
                            backAndForth = true;
                        }
                    }
                }
                else
                {
                    // The arrows are created on first use or after DestroySelectionArrows. Each
                    // one points outward along its axis, is tipped flat by the 90-degree x
                    // rotation, and has its collider turned off so that it cannot block building
                    // raycasts.
                    selectedBuildingArrows[0] = Instantiate(selectedBuildingArrow, selectedBuilding.transform.position + new Vector3(selectedBuilding.Size.x * cellSize, 3f, 0f), Quaternion.identity);
                    selectedBuildingArrows[0].transform.forward = Vector3.right;

                    selectedBuildingArrows[1] = Instantiate(selectedBuildingArrow, selectedBuilding.transform.position + new Vector3(0f, 3f, selectedBuilding.Size.y * cellSize), Quaternion.identity);
                    selectedBuildingArrows[1].transform.forward = Vector3.forward;

                    selectedBuildingArrows[2] = Instantiate(selectedBuildingArrow, selectedBuilding.transform.position + new Vector3(-selectedBuilding.Size.x * cellSize, 3f, 0f), Quaternion.identity);
                    selectedBuildingArrows[2].transform.forward = Vector3.left;

                    selectedBuildingArrows[3] = Instantiate(selectedBuildingArrow, selectedBuilding.transform.position + new Vector3(0f, 3f, -selectedBuilding.Size.y * cellSize), Quaternion.identity);
                    selectedBuildingArrows[3].transform.forward = -Vector3.forward;

                    for (int i = 0; i < selectedBuildingArrows.Length; i++)
                    {
                        selectedBuildingArrows[i].transform.Rotate(90, 0, 0);
                        selectedBuildingArrows[i].transform.localScale = new Vector3(9f, 9f, 9f);
                        selectedBuildingArrows[i].GetComponent<MeshCollider>().enabled = false;
                    }
                }

                lastSelectedBuilding = selectedBuilding;
            }
            yield return null;
        }

        // StopAllCoroutines also ends every SetDynamicPlacementMeshHeight loop started during the
        // mode. This runs after the loop, inside the coroutine that is ending anyway.
        DestroySelectionArrows();
        StopAllCoroutines();

        GridManagerV2.Instance.SetPlacementMeshInvisible();
        InputManager.Press -= Instance.TakeBuilding;
        InputManager.Move -= Instance.MoveBuilding;
        InputManager.Release -= Instance.PlaceBuilding;
        InputManager.Click -= Instance.OpenObstacleDestructionWindow;
        InputManager.Click -= Instance.ZoomToFoodProductionBuilding;

        InputManager.Click += Instance.ZoomToFoodProductionBuilding;
    }

    /// <summary>
    /// Uses DestroyImmediate so that the array slots compare equal to null in the same frame, which
    /// ShowSelectedBuilding relies on to rebuild the arrows on its next pass.
    /// </summary>
    private void DestroySelectionArrows()
    {
        if (selectedBuildingArrows == null)
            return;
        for (int i = 0; i < selectedBuildingArrows.Length; i++)
        {
            if(selectedBuildingArrows[i] != null)
                DestroyImmediate(selectedBuildingArrows[i]);
        }
    }

    /// <summary>
    /// First-run layout: the multi-field building 22 and the storages 100 and 102, each at its
    /// configured START_POSITION. The config's 2D y is used as the world z.
    /// </summary>
    private void SpawnBasicBuildings()
    {
        SpawnFoodBuilding(new Vector2(2, 2), 22, 1, new Vector3(ConfigManager.GetBuilding(22).START_POSITION.x, 0f, ConfigManager.GetBuilding(22).START_POSITION.y));
        SpawnProductionBuilding(new Vector2(2, 2), 100, 2, new Vector3(ConfigManager.GetBuilding(100).START_POSITION.x, 0f, ConfigManager.GetBuilding(100).START_POSITION.y));
        SpawnProductionBuilding(new Vector2(2, 2), 102, 2, new Vector3(ConfigManager.GetBuilding(102).START_POSITION.x, 0f, ConfigManager.GetBuilding(102).START_POSITION.y));
    }

    /// <summary>
    /// Maps the footprint to a free-spot slot: 3x3 uses index 2, 2x2 uses 3, and 1x1 uses a single
    /// free cell. 2x1 tries slot 4 as-is and then slot 5 rotated, and 1x2 tries slot 4 rotated and
    /// then slot 5 as-is. With no match, the purchase is rolled back through SetToPrePurchase and
    /// the instance destroyed before it is registered anywhere.
    /// </summary>
    private void SpawnDecoBuilding(Vector2 size, int id, int category)
    {
        Vector3[] freeSpot = GridManagerV2.Instance.FindFreeSpace();
        GameObject newBuilding = Instantiate(CachedResources.Load("World/Deco/Building" + id) as GameObject);
        if (size == new Vector2(3, 3))
        {
            SetBuilding(freeSpot[2], newBuilding, category);
        }
        else if (size == new Vector2(2, 2))
        {
            SetBuilding(freeSpot[3], newBuilding, category);
        }
        else if (size == new Vector2(1, 1))
        {
            Vector3 freeCell = GridManagerV2.Instance.GetFreeCellPosition();
            if (freeCell.y != -10000f)
                SetBuilding(freeCell, newBuilding, category);
        }
        else if (size == new Vector2(2, 1) && freeSpot[4].y != -10000f)
        {
            SetBuilding(freeSpot[4], newBuilding, category);
        }
        else if (size == new Vector2(2, 1) && freeSpot[5].y != -10000f)
        {
            SetBuildingAndRotate(freeSpot[5], newBuilding, category);
        }
        else if (size == new Vector2(1, 2) && freeSpot[4].y != -10000f)
        {
            SetBuildingAndRotate(freeSpot[4], newBuilding, category);
        }
        else if (size == new Vector2(1, 2) && freeSpot[5].y != -10000f)
        {
            SetBuilding(freeSpot[5], newBuilding, category);
        }
        else
        {
            PlayerManager.SetToPrePurchase();
            Destroy(newBuilding);
            return;
        }
        newBuilding.GetComponent<BaseBuilding>().UniqueBuildingID = GenerateProductionID();
        newBuilding.GetComponent<BaseBuilding>().UpgradeLevel = 1;

        DecoManager.Instance.CreateNewProduction(newBuilding.GetComponent<BaseBuilding>());

        QuestManager.UpdateMediumQuests(Quests.buyDecos);
    }

    /// <summary>
    /// Enclosures try the Z-aligned slot 0 and then the X-aligned slot 1, which is placed by
    /// rotating. A given worldPosition replaces the found spot, but the room check still uses the
    /// free-spot result. New enclosures start with one open slot and five in state 3. isEnclosure
    /// false spawns a parking space and returns null.
    /// </summary>
    private FellieEnclosure SpawnFellieBuilding(int category, Vector3? worldPosition = null, bool isEnclosure = true, int id = 0)
    {
        if (isEnclosure)
        {
            Vector3[] freeSpot = GridManagerV2.Instance.FindFreeSpace();
            GameObject newEnclosure = Instantiate(CachedResources.Load("World/Fellies/enclosure_" + id) as GameObject);
            if (freeSpot[0].y != -10000f)
                Sets6x4AlignedToZ(worldPosition ?? freeSpot[0], newEnclosure, category);
            else if (freeSpot[1].y != -10000f)
                Set6x4AlignedToX(worldPosition ?? freeSpot[1], newEnclosure, category);
            else
            {
                PlayerManager.SetToPrePurchase();
                Destroy(newEnclosure);
                return null;
            }
            BaseBuilding building = newEnclosure.GetComponent<BaseBuilding>();
            building.BuildingID = id;
            building.UniqueBuildingID = GenerateProductionID();
            building.UpgradeLevel = 1;
            building.ProductionSlots = new byte[]{ 0, 3, 3, 3, 3, 3 };
            SetProducedResources(building);

            AchievementManager.CountUpAchievementAndCheckOnFullfillment(AchievementManager.TaskType.buildEnclosure, 1);

            return newEnclosure.GetComponent<FellieEnclosure>();
        }
        else
        {
            SpawnParkingSpace();
            return null;
        }
    }

    /// <summary>
    /// Rebuilds the saved field models for building 22, placing each at the child transform with
    /// the slot's index. Slots marked -1 stay empty. The loop runs from the last slot down, which
    /// does not change the result, since every slot is written independently.
    /// </summary>
    private void SpawnFields(BaseBuilding building)
    {
        for (int i = building.FieldIDs.Length - 1; i >= 0; i--)
        {
            if (building.FieldIDs[i] != -1)
            {
                GameObject newField = Instantiate(CachedResources.Load("World/Food/Building" + building.FieldIDs[i]), building.transform.GetChild(i).transform.position, Quaternion.identity, building.transform) as GameObject;
                building.Fields[i] = newField;
                if (building.FieldIDs[i] > 300)
                    newField.GetComponent<Animator>().SetBool("blowingWind", true);
            }
        }
    }

    /// <summary>
    /// Footprints other than 1x1 use FindFreeSpace slots (2 for 3x3, 3 for 2x2), and 1x1 uses a
    /// single free cell passed to Set3x3Building. Building 22 starts with four free slots and no
    /// fields. Any other food building starts with one slot set to 1, the value
    /// IsBuildingStillProducing treats as producing.
    /// </summary>
    private void SpawnFoodBuilding(Vector2 size, int id, int category, Vector3? worldPosition = null)
    {
        Vector3[] freeSpot;
        if (size != new Vector2(1, 1))
        {
            freeSpot = GridManagerV2.Instance.FindFreeSpace();
        }
        else
        {
            freeSpot = new[] { GridManagerV2.Instance.GetFreeCellPosition() };
        }
        GameObject newBuilding = Instantiate(CachedResources.Load("World/Food/Building" + id) as GameObject);
        if (size == new Vector2(3, 3))
            Set3x3Building(worldPosition ?? freeSpot[2], newBuilding, category);
        else if (size == new Vector2(2, 2))
            Set2x2Building(worldPosition ?? freeSpot[3], newBuilding, category);
        else if (size == new Vector2(1, 1))
            Set3x3Building(worldPosition ?? freeSpot[0], newBuilding, category);
        else
        {
            PlayerManager.SetToPrePurchase();
            Destroy(newBuilding);
            return;
        }
        BaseBuilding building = newBuilding.GetComponent<BaseBuilding>();
        if (building.BuildingID == 22)
        {
            building.ProductionSlots = new byte[] { 0, 0, 0, 0 };
            building.FieldIDs = new int[] { -1, -1, -1, -1 };
        }
        else
        {
            building.ProductionSlots = new byte[] { 1 };
        }
        SetProducedResources(building);
        building.UniqueBuildingID = GenerateProductionID();
        newBuilding.GetComponent<BaseBuilding>().UpgradeLevel = 1;
        // Buildings with a cycle limit start producing at once. The item is the last ItemData
        // entry bound to this building (0 if none), and the count passed is the limit minus one,
        // so a limit of 3 passes 2.
        if (ConfigManager.GetBuilding(building.BuildingID).MAX_PRODUCTION_CYCLES != 0)
        {
            int index = 0;
            for (int i = 0; i < ProductionManager.ItemData.Count; i++)
            {
                var itemData = ProductionManager.ItemData[i];
                if (itemData.BUILDING_ID == building.BuildingID)
                {
                    index = itemData.ID;
                }
            }
            ProductionManager.Instance.StartProduction(index, building, 0, true,
                ConfigManager.GetBuilding(building.BuildingID).MAX_PRODUCTION_CYCLES - 1);
        }
    }

    /// <summary>
    /// Fills producedResources with every item ID whose BUILDING_ID matches, in ItemData order.
    /// EnoughResourcesForProduction then checks those recipes.
    /// </summary>
    private void SetProducedResources(BaseBuilding building)
    {
        List<int> produceResources = new List<int>();
        for (int i = 0; i < ProductionManager.ItemData.Count; i++)
        {
            if (building.BuildingID == ProductionManager.ItemData[i].BUILDING_ID)
                produceResources.Add(ProductionManager.ItemData[i].ID);
        }
        building.producedResources = produceResources.ToArray();
    }

    /// <summary>
    /// A given worldPosition takes priority and skips the room check, which is how the starting
    /// buildings are placed. Otherwise 2x2 uses slot 3 and 3x3 uses slot 2, and any other size
    /// rolls back the purchase. New production buildings start with one open slot and three in
    /// state 3, and IDs 100 and 102 become the storage references.
    /// </summary>
    private void SpawnProductionBuilding(Vector2 size, int id, int category, Vector3? worldPosition = null)
    {
        Vector3[] freeSpot = GridManagerV2.Instance.FindFreeSpace();
        GameObject newBuilding = Instantiate(CachedResources.Load("World/Production/Building" + id) as GameObject);
        if (worldPosition != null)
            SetBuilding(worldPosition.Value, newBuilding, category);
        else if (size == new Vector2(2, 2) && freeSpot[3].y != -10000f)
            SetBuilding(freeSpot[3], newBuilding, category);
        else if (size == new Vector2(3, 3) && freeSpot[2].y != -10000f)
            SetBuilding(freeSpot[2], newBuilding, category);
        else
        {
            PlayerManager.SetToPrePurchase();
            Destroy(newBuilding);
            return;
        }
        BaseBuilding building = newBuilding.GetComponent<BaseBuilding>();
        SetProducedResources(building);
        building.ProductionSlots = new byte[] { 0, 3, 3, 3 };

        building.UniqueBuildingID = GenerateProductionID();
        building.UpgradeLevel = 1;
        if (id == 100)
            Storage = building;
        else if (id == 102)
            FellieStorage = building;

        if (ConfigManager.GetBuilding(building.BuildingID).BUILDING_TYPE == "production")
        {
            newBuilding.transform.Find("IdleParticles").gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Chooses the prefab folder from the saved shop category. In category 0, ID 0 is the parking
    /// space and 105 the obstacle, and any other ID is an enclosure. Unknown categories return
    /// null, and the loaders skip those records.
    /// </summary>
    private GameObject SpawnSavedBuilding(Vector2 size, int id, int shopCategory)
    {
        switch (shopCategory)
        {
            case 0:
                if (id == 0)
                    return Instantiate(CachedResources.Load("World/Customer/parkingSpace") as GameObject);
                if (id == 105)
                    return Instantiate(CachedResources.Load("World/Food/Obstacle") as GameObject);
                return Instantiate(CachedResources.Load("World/Fellies/enclosure_" + id) as GameObject);
            case 1:
                return Instantiate(CachedResources.Load("World/Food/Building" + id) as GameObject);
            case 2:
                return Instantiate(CachedResources.Load("World/Production/Building" + id) as GameObject);
            case 3:
                return Instantiate(CachedResources.Load("World/Deco/Building" + id) as GameObject);
            default:
                return null;
        }
    }

    /// <summary>
    /// A Press handler in building mode. It picks up the building under the pointer unless a drag
    /// is already in progress. Non-movable buildings are released at once. For a movable one, it
    /// stores the position for a fallback, frees its cells so that it does not collide with itself
    /// while dragged, and sets the overlay's destroy button.
    /// </summary>
    private void TakeBuilding(Vector3 mousePosition)
    {
        mouseRay = Camera.main.ScreenPointToRay(mousePosition);
        if (Physics.Raycast(mouseRay, out hit, Mathf.Infinity, BuildingLayer) && PickedUpBuilding == null)
        {
            if ((PickedUpBuilding = hit.collider.GetComponentInParent<BaseBuilding>()) != null)
            {
                if (!PickedUpBuilding.Moveable)
                {
                    PickedUpBuilding = null;
                    return;
                }

                lastValidPosition = PickedUpBuilding.transform.position;
                selectedBuilding = PickedUpBuilding;
                gotBuilding = true;
                if (PickedUpBuilding.shadowOrUnderground != null)
                {
                    PickedUpBuilding.shadowOrUnderground.SetActive(false);
                }
                // The cells are freed only when the anchor point is above the grid. Otherwise the
                // building stays where it was, and its cells are left as they are.
                if (Physics.Raycast(PickedUpBuilding.transform.position + PickedUpBuilding.RayCastBaseAnchor, Vector3.down, out hit, 1000f, GridLayer))
                {
                    GridManagerV2.Instance.setCellsToFree(PickedUpBuilding.transform.position + PickedUpBuilding.RayCastBaseAnchor, PickedUpBuilding.NeighbourCode);
                }
                else
                {
                    PickedUpBuilding.transform.position = lastValidPosition;
                    Debug.Log("Can't set cells free");
                }

                // Destruction is blocked when config forbids it, when the tutorial is running, or
                // when a slot is in state 1 or 2. Obstacles get the paid removal button, and every
                // other building gets the plain one.
                if (!ConfigManager.GetBuilding(selectedBuilding.BuildingID).DESTROYABLE
                    || TutorialManager.tutorialRunning)
                {
                    buildingModusOverlay.DisableDestructionButton();
                }
                else if (IsBuildingStillProducing(selectedBuilding))
                {
                    buildingModusOverlay.DisableDestructionButton();
                }
                else
                {
                    buildingModusOverlay.EnableDestructionButton();
                }

                if (selectedBuilding.tag != "Obstacle")
                {
                    buildingModusOverlay.SetSimpleDestructionButton();
                }
                else
                {
                    buildingModusOverlay.SetDestructionBuyButton();
                }
                PickedUpBuilding.animator.SetTrigger("PickUp");
                if (ConfigManager.GetBuilding(selectedBuilding.BuildingID).BUILDING_TYPE == "decoration")
                {
                    if (DecoManager.Instance.IsDecoCurrentlyRunning(selectedBuilding))
                        DecoManager.Instance.DeactivateParticleOrAnimation(selectedBuilding);
                }
                SoundManager.PlayUISound("element_movement", 1f);
            }
        }
    }

    /// <summary>
    /// Slot states 1 and 2 count as producing. Free (0) and state 3 do not.
    /// </summary>
    private bool IsBuildingStillProducing(BaseBuilding building)
    {
        for (int i = 0; i < building.ProductionSlots.Length; i++)
        {
            if (building.ProductionSlots[i] == 1
                || building.ProductionSlots[i] == 2)
                return true;
        }
        return false;
    }

    /// <summary>
    /// A Click handler in the free view. Tapping a FoodProduction building selects it, moves the
    /// camera to its "Cam Transform" child after storing the current view, and opens the production
    /// window: the tree window when config sets a cycle limit, the plain one when the limit is 0.
    /// Open windows, multitouch and the one-shot NoZooming flag block it.
    /// </summary>
    public void ZoomToFoodProductionBuilding(Vector3 mousePosition)
    {
        if (WindowManager.IsAnyWindowOpen() || InputManager.NoZooming || Input.touchCount > 1)
        {
            InputManager.NoZooming = false;
            return;
        }

        mouseRay = CameraManager.GameCamera.ScreenPointToRay(mousePosition);

        if (Physics.Raycast(mouseRay, out hit, 1000f, BuildingLayer))
        {
            if (hit.collider.tag == "FoodProduction")
            {
                selectedProductionBuilding = hit.collider.GetComponent<BaseBuilding>();
                // Broken buildings never open. Trees also stay closed when there are no
                // productions for the current buildings.
                if (selectedProductionBuilding.Broken
                    || (ProductionManager.Instance.GetProductionsOfCurrentBuildings().Count == 0
                    && ConfigManager.GetBuilding(selectedProductionBuilding.BuildingID).BUILDING_TYPE == "tree"))
                    return;
                CameraManager.StorePosition();
                CameraManager.MoveToPoint(hit.collider.transform.Find("Cam Transform").transform.position, hit.collider.transform.Find("Cam Transform").transform.rotation, 1f, true, 28.9f, false);
                int buildingId = hit.collider.GetComponent<BaseBuilding>().BuildingID;
                if (ConfigManager.GetBuilding(buildingId).MAX_PRODUCTION_CYCLES == 0)
                {
                    WindowManager.OpenWindow<GUIProductionWindow>(true, false, true, true, false, true);
                }
                else
                {
                    WindowManager.OpenWindow<GUITreeProductionWindow>(true, false, true, true, false, true);
                }
                // The colliders are enlarged while the window is open, factor 10 on x and y.
                // SetBoxColliderSize is also the way to scale them back.
                SetBoxColliderSize(selectedProductionBuilding, 10f);
            }
        }
    }

    /// <summary>
    /// The same flow as the click version, for callers holding a world point: the ray is cast
    /// straight down from that point. It does not check the broken or tree conditions, and it does
    /// not read or clear NoZooming.
    /// </summary>
    public void ZoomToFoodProductionBuildingNonMouse(Vector3 position)
    {
        if (WindowManager.IsAnyWindowOpen() || Input.touchCount > 1)
            return;

        mouseRay = new Ray(position, Vector3.down);

        if (Physics.Raycast(mouseRay, out hit, 1000f, BuildingLayer))
        {
            if (hit.collider.tag == "FoodProduction")
            {
                CameraManager.StorePosition();
                CameraManager.MoveToPoint(hit.collider.transform.Find("Cam Transform").transform.position, hit.collider.transform.Find("Cam Transform").transform.rotation, 1f, true, 28.9f, false);
                selectedProductionBuilding = hit.collider.GetComponent<BaseBuilding>();
                int buildingId = hit.collider.GetComponent<BaseBuilding>().BuildingID;
                if (ConfigManager.GetBuilding(buildingId).MAX_PRODUCTION_CYCLES == 0)
                {
                    WindowManager.OpenWindow<GUIProductionWindow>(true, false, true, true, false, true);
                }
                else
                {
                    WindowManager.OpenWindow<GUITreeProductionWindow>(true, false, true, true, false, true);
                }
                SetBoxColliderSize(selectedProductionBuilding, 10f);
            }
        }
    }

    /// <summary>
    /// Scales every child BoxCollider on x and y only; z is multiplied by 1. A size of (2, 3, 4)
    /// with factor 10 becomes (20, 30, 4), and factor 0.1 brings it back.
    /// </summary>
    public void SetBoxColliderSize(BaseBuilding building, float factor)
    {
        if (building == null)
            return;

        BoxCollider[] colliders = building.GetComponentsInChildren<BoxCollider>();

        for (int i = 0; i < colliders.Length; i++)
        {
            colliders[i].size = new Vector3(colliders[i].size.x * factor, colliders[i].size.y * factor, colliders[i].size.z * 1f);
        }
    }

    /// <summary>
    /// Drives the animator's "active" flag. Turning it on also starts the building's sound, and
    /// turning it off stops every world sound on the object.
    /// </summary>
    public void EnableDisableBuildingAnimation(BaseBuilding building, bool yesOrNo)
    {
        building.animator.SetBool("active", yesOrNo);
        if (yesOrNo)
            PlayCorrespondingSoundEffect(building);
        else
            SoundManager.StopObjectWorldSounds(building.gameObject);
    }

    /// <summary>
    /// Chooses the looping world sound by config building ID. Several IDs share a clip, and IDs not
    /// listed play nothing.
    /// </summary>
    public void PlayCorrespondingSoundEffect(BaseBuilding building)
    {
        switch (building.BuildingID)
        {
            case 134:
                SoundManager.PlayWorldSound(building.gameObject, "element_apple");
                break;
            case 146:
                SoundManager.PlayWorldSound(building.gameObject, "element_cat");
                break;
            case 138:
                SoundManager.PlayWorldSound(building.gameObject, "swinging_01");
                break;
            case 130:
                SoundManager.PlayWorldSound(building.gameObject, "swinging_02");
                break;
            case 131:
                SoundManager.PlayWorldSound(building.gameObject, "swinging_02");
                break;
            case 137:
                SoundManager.PlayWorldSound(building.gameObject, "swinging_03");
                break;
            case 133:
                SoundManager.PlayWorldSound(building.gameObject, "swinging_03");
                break;
            case 125:
                SoundManager.PlayWorldSound(building.gameObject, "element_water_01");
                break;
            case 136:
                SoundManager.PlayWorldSound(building.gameObject, "element_water_02");
                break;
            case 141:
                SoundManager.PlayWorldSound(building.gameObject, "element_water_03");
                break;
            case 129:
                SoundManager.PlayWorldSound(building.gameObject, "element_machine_01");
                break;
            case 139:
                SoundManager.PlayWorldSound(building.gameObject, "bouncing_01");
                break;
        }
    }

    /// <summary>
    /// Building 22 with a field index plays the particle system at that position in
    /// GetComponentsInChildren order, so the order of child systems must match the field slots. Any
    /// other case plays the first particle system found.
    /// </summary>
    public void EnableFinishParticles(BaseBuilding building, int fieldIndex)
    {
        if (building.BuildingID == 22 && fieldIndex != -1)
        {
            var partSys = building.GetComponentsInChildren<ParticleSystem>()[fieldIndex];
            if (partSys != null)
                partSys.Play();
        }
        else
        {
            var partSys = building.GetComponentInChildren<ParticleSystem>();
            if (partSys != null)
                partSys.Play();
        }
    }

    /// <summary>
    /// The stop counterpart of EnableFinishParticles, with the same choice of particle system.
    /// </summary>
    public void DisableFinishParticles(BaseBuilding building, int fieldIndex)
    {
        if (building.BuildingID == 22 && fieldIndex != -1)
        {
            var partSys = building.GetComponentsInChildren<ParticleSystem>()[fieldIndex];
            if (partSys != null)
                partSys.Stop();
        }
        else
        {
            var partSys = building.GetComponentInChildren<ParticleSystem>();
            if (partSys != null)
                partSys.Stop();
        }
    }
}
