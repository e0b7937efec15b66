/*
 * When a drag on this power-up ends, passes the release point to GameManager.bombDragged, finding
 * GameManager by its tag each time.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DragAndDropBomb : MonoBehaviour, IEndDragHandler {

    public void OnEndDrag(PointerEventData eventData) {
        GameObject.FindGameObjectWithTag("GameController").GetComponent<GameManager>().bombDragged(eventData.position);
    }
}
