// Stand-in for the Joystick Pack (on-screen joystick): the base class that turns pointer drags into a direction.
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class Joystick : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
{
    [SerializeField] private float handleRange = 1f;
    [SerializeField] private float deadZone;
    [SerializeField] private AxisOptions axisOptions = AxisOptions.Both;
    [SerializeField] protected RectTransform background;
    [SerializeField] private RectTransform handle;
    protected RectTransform baseRect;
    protected Vector2 offestPostion;
    private Vector2 input;

    [field: NonSerialized] public JoystickArgData JoystickArgData { get; } = new JoystickArgData();

    protected virtual void Start()
    {
        baseRect = GetComponent<RectTransform>();
        offestPostion = background.position;
    }

    public virtual void OnPointerDown(PointerEventData eventData) => OnDrag(eventData);

    public void OnDrag(PointerEventData eventData)
    {
        var radius = GetRadius();
        // Measures from the background position cached in Start and ignores canvas scale; the
        // Joystick Pack recomputes the background's screen point on each drag and divides by
        // radius times canvas.scaleFactor.
        input = (eventData.position - offestPostion) / radius;
        if (axisOptions == AxisOptions.Horizontal) input.y = 0f;
        else if (axisOptions == AxisOptions.Vertical) input.x = 0f;
        HandleInput(input.magnitude, input.normalized, radius, null);
        JoystickArgData.direction = input;
        JoystickArgData.isActive = true;
    }

    public virtual void OnPointerUp(PointerEventData eventData)
    {
        input = Vector2.zero;
        if (handle != null) handle.anchoredPosition = Vector2.zero;
        JoystickArgData.direction = Vector2.zero;
        JoystickArgData.isActive = false;
        JoystickArgData.isCancel = true;
    }

    protected virtual void HandleInput(float magnitude, Vector2 normalised, Vector2 radius, Camera cam)
    {
        if (magnitude <= deadZone) input = Vector2.zero;
        else if (magnitude > 1f) input = normalised;
        if (handle != null) handle.anchoredPosition = input * radius * handleRange;
    }

    protected virtual Vector2 GetRadius() => background.sizeDelta / 2f;

    protected Vector2 ScreenPointToAnchoredPosition(Vector2 screenPosition)
    {
        Vector2 local = baseRect.InverseTransformPoint(screenPosition);
        return local - ((Vector2)background.localPosition - background.anchoredPosition);
    }
}
