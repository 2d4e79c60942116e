using System;
using UnityEngine;

/// <summary>
/// One cell of the island grid. neighbors holds the indexes of the eight cells around it (-1 where
/// there is none); neighbour code n of a building steps to neighbors[n - 1].
/// </summary>
[Serializable]
public class CellV2
{
    // free must stay first: new cells are never given a state.
    public enum state
    {
        free,
        occupied
    }

    public Vector3 position;
    public int index;
    public int[] neighbors;
    public state currentCellState;
}
