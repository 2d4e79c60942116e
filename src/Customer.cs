/*
 * Customer data serialized with Newtonsoft.Json, except the two JsonIgnore scene references.
 */
using UnityEngine;
using Newtonsoft.Json;

public class Customer {
	public uint parkingSpaceId;
	public int Type;
	public int[][] Order;
	public float ExpReward ;
	public float MoneyReward;
    [JsonIgnore]
    public BaseBuilding ReferenceBuilding;
    [JsonIgnore]
    public GameObject ReferenceAlien;
}
