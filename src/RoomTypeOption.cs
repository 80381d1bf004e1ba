/*
 * Menu option whose activation does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class RoomTypeOption : MenuOption {
    public override void Activate() {
    }
}
