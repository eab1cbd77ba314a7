/*
 * Holds inspector-set references to a scroll view, a button and a character container.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharacterCustomizationUI : GNUIModal
{
    [SerializeField]
    ScrollRect scroll;

    [SerializeField]
    Button BaseButton;

    [SerializeField]
    Transform CharacterContainer;
}
