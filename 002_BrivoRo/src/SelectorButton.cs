/*
 * Relays pointer hover and drag start on a selector button as events. HoverChanged fires with true
 * on enter and false on exit, for other code to subscribe to.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class SelectorButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IBeginDragHandler
{
    public event Action<bool> HoverChanged;
    public event Action DragStarted;
    
    public Image Icon;
    public TextMeshProUGUI TextMesh;
    public Button Button;

    public void OnBeginDrag(PointerEventData eventData)
    {
        DragStarted?.Invoke();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        HoverChanged?.Invoke(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        HoverChanged?.Invoke(false);
    }

    void OnValidate()
    {
        // In the editor, an unassigned Button is filled from this object or its children.
        if (null == Button)
        {
            Button = GetComponentInChildren<Button>();
        }
    }
}
