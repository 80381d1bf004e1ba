/*
 * List option that keeps a map from region name to Photon CloudRegionCode with one entry. Awake is
 * empty and Update defers to ListOption.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RegionOption : ListOption {

    Dictionary<string, CloudRegionCode> regionMap = new Dictionary<string, CloudRegionCode>() {
        {"US East",     CloudRegionCode.us},
    };	
    void Awake () {
        
    }
	
	protected override void Update () {
        
        base.Update();
	}
}
