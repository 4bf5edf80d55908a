// Stand-in for FingerGestures (the touch gesture library): pinch, drag and tap recognizers reading Input touches.
using UnityEngine;

public class PinchGesture { public float Delta; }
public class DragGesture { public Vector2 DeltaMove; }
public class TapGesture { }
public class SwipeGesture { }

// Each recognizer sends its message with the gesture to its own GameObject. A touch state left in place
// (Input keeps touches until replaced) is read once: only a changed state is a new event.

// One finger moving: OnDrag with DeltaMove = the touch's deltaPosition.
public class DragRecognizer : MonoBehaviour
{
    Touch last;
    bool hadOne;

    void Update()
    {
        if (Input.touchCount != 1) { hadOne = false; return; }
        Touch t = Input.GetTouch(0);
        bool same = hadOne && last.fingerId == t.fingerId && last.phase == t.phase
            && Same(last.position, t.position) && Same(last.deltaPosition, t.deltaPosition);
        last = t;
        hadOne = true;
        if (!same && t.phase == TouchPhase.Moved && (t.deltaPosition.x != 0 || t.deltaPosition.y != 0))
            gameObject.SendMessage("OnDrag", new DragGesture { DeltaMove = t.deltaPosition });
    }

    static bool Same(Vector2 p, Vector2 q) { return p.x == q.x && p.y == q.y; }
}

// Two fingers changing their distance: OnPinch with Delta = the change in distance.
public class PinchRecognizer : MonoBehaviour
{
    float lastDistance;
    int finger0 = -1, finger1 = -1;

    void Update()
    {
        if (Input.touchCount != 2) { finger0 = finger1 = -1; return; }
        Touch a = Input.GetTouch(0), b = Input.GetTouch(1);
        float distance = Distance(a.position.x - b.position.x, a.position.y - b.position.y);
        float before;
        if (a.fingerId == finger0 && b.fingerId == finger1) before = lastDistance;
        else if (a.phase == TouchPhase.Began || b.phase == TouchPhase.Began) before = distance;
        else before = Distance(a.position.x - a.deltaPosition.x - b.position.x + b.deltaPosition.x,
            a.position.y - a.deltaPosition.y - b.position.y + b.deltaPosition.y);
        finger0 = a.fingerId;
        finger1 = b.fingerId;
        lastDistance = distance;
        if (distance != before)
            gameObject.SendMessage("OnPinch", new PinchGesture { Delta = distance - before });
    }

    static float Distance(float dx, float dy) { return (float)System.Math.Sqrt(dx * dx + dy * dy); }
}

// One finger down and up again without moving far: OnTap.
public class TapRecognizer : MonoBehaviour
{
    const float MaxMove = 50f;
    int finger = -1;
    Vector2 downAt;

    void Update()
    {
        if (Input.touchCount != 1) { finger = -1; return; }
        Touch t = Input.GetTouch(0);
        if (t.phase == TouchPhase.Began) { finger = t.fingerId; downAt = t.position; return; }
        if (t.fingerId != finger) { finger = -1; return; }
        if (t.phase == TouchPhase.Canceled) { finger = -1; return; }
        if (t.phase != TouchPhase.Ended) return;
        finger = -1;
        float dx = t.position.x - downAt.x, dy = t.position.y - downAt.y;
        if (dx * dx + dy * dy <= MaxMove * MaxMove)
            gameObject.SendMessage("OnTap", new TapGesture());
    }
}
