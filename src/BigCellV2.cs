using System;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// One island module of the grid. ReferencePositions are its four corners and neighbors the eight
/// modules around it (-1 where there is none). Borders are the scene objects on its four sides and
/// are not saved.
/// </summary>
[Serializable]
public class BigCellV2
{
    public Vector3 position;
    public Vector3[] ReferencePositions;
    public int[] neighbors;
    public int index;

    [NonSerialized]
    [JsonIgnore]
    public GameObject[] Borders = new GameObject[4];
}
