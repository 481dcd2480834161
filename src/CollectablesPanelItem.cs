using System;
using VeldeFen.Library.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Menu slot that highlights through selectionFrame when selected. It reports itself through
/// OnSelected only when it holds an item.
/// </summary>
public class CollectablesPanelItem : ScrollMoveButton, ISelectHandler, IDeselectHandler
{
    [SerializeField] 
    private Image thumbnailImage;

    [SerializeField]
    private Sprite activeBackground;

    [SerializeField]
    private Image selectionFrame;

    /// <summary>
    /// Event which sends the inventory slot whick has been selected by the user 
    /// </summary>
    public event Action<CollectablesPanelItem> OnSelected;

    /// <summary>
    /// Whether the slot holds no item
    /// </summary>
    public bool IsEmpty { get; set; }

    /// <summary>
    /// Opens the Panel if it's not empty
    /// </summary>
    public void OpenItem()
    {
        // Empty slots raise nothing, so listeners never receive a slot without an item.
        if (!IsEmpty)
        {
            OnSelected?.Invoke(this);
        }
    }

    /// <summary>
    /// Sets the active background and the thumbnail image
    /// </summary>
    /// <param name="sprite"></param>
    public void SetThumbnail(Sprite sprite)
    {
        // Needs an Image on the same GameObject. IsEmpty is not changed here, so callers must set
        // it separately.
        GetComponent<Image>().sprite = activeBackground;
        thumbnailImage.sprite = sprite;
        thumbnailImage.gameObject.SetActive(true);
    }
    public void OnSelect(BaseEventData eventData)
    {
        // selectionFrame is optional; without it, selection has no visual.
        if (selectionFrame != null)
        {
            selectionFrame.gameObject.SetActive(true);
        }
    }

    public void OnDeselect(BaseEventData eventData)
    {
        if (selectionFrame != null)
        {
            selectionFrame.gameObject.SetActive(false);
        }
    }
}
