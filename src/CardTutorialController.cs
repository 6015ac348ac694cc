using UnityEngine;

/// <summary>
/// Tracks hover on one card; isMouseOver is only as current as the last OnMouseOver or OnMouseExit
/// message from the collider.
/// </summary>
public class CardTutorialController : MonoBehaviour
{
    // This script is in charge of a specific card and tracks whether the mouse is over it.

    public CardTutorial card;
    public BoxCollider2D thisCard;
    public bool isMouseOver;

    private void Start()
    {
        // Get the card's collider.

        thisCard = gameObject.GetComponent<BoxCollider2D>();
    }

    private void OnMouseOver()
    {
        // OnMouseOver fires every frame while hovered, so this stays true until OnMouseExit clears
        // it.
        isMouseOver = true;
    }
    private void OnMouseExit()
    {
        isMouseOver = false;
    }
}
