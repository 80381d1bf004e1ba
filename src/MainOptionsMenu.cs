/*
 * Declares an options menu that adds nothing to BasicMenu.
 */
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MainOptionsMenu : BasicMenu
{


}
