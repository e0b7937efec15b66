/*
 * When a drag on this power-up ends, passes the release point to GameManager.mineDragged, finding
 * GameManager by its tag each time.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DragAndDropMine : MonoBehaviour, IEndDragHandler {

    public void OnEndDrag(PointerEventData eventData) {
        GameObject.FindGameObjectWithTag("GameController").GetComponent<GameManager>().mineDragged(eventData.position);
    }
}
