/*
 * Scene-wide registry of shipping crates. Awake sets the static instance and an empty list, and
 * opening the door tells each crate to pick its colour.
 */
using UnityEngine;
using System.Collections.Generic;

public class CrateHandler : MonoBehaviour {
	public static CrateHandler instance;
	[HideInInspector]
	public List<ShippingCrate> crates;

	void Awake()
	{
		instance = this;
		crates = new List<ShippingCrate>();
	}

	public void OnOpenDoorDecideColor()
	{
		foreach(ShippingCrate s in crates)
		{
			s.DecideColor();
		}
	}
}
