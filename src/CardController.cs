/*
 * Tracks whether the mouse pointer is over this object's collider through Unity's OnMouseOver and
 * OnMouseExit callbacks.
 */
using UnityEngine;

public class CardController : MonoBehaviour
{
    public Card card;
    public BoxCollider2D thisCard;
    public bool isMouseOver;

    void Start()
    {
        thisCard = gameObject.GetComponent<BoxCollider2D>();
    }

    void OnMouseOver()
    {
        isMouseOver = true;
    }

    void OnMouseExit()
    {
        isMouseOver = false;
    }
}
