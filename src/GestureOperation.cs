/*
 * Routes pinch, tap and drag input to whichever object or callback is registered at the moment,
 * one listener per kind. Awake adds the recognizers that deliver gestures to OnPinch, OnTap and
 * OnDrag. A pinch scales the registered object relative to its scale at registration, a drag
 * passes on only its horizontal movement, and a tap calls a single stored callback.
 */
using UnityEngine;

public class GestureOperation : MonoBehaviour
{
	private static GestureOperation _instance;
	public static GestureOperation Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<GestureOperation>();
			}
			return _instance;
		}
	}

	private int _screenWidth;
	public int ScreenWidth
	{
		get
		{
			// Screen size is read on first use and cached; a zero value is read again.
			if (_screenWidth == 0)
			{
				_screenWidth = Screen.width;
			}
			return _screenWidth;
		}
	}

	private int _screenHeight;
	public int ScreenHeight
	{
		get
		{
			if (_screenHeight == 0)
			{
				_screenHeight = Screen.height;
			}
			return _screenHeight;
		}
	}
 
	void Awake()
	{
		gameObject.AddComponent<PinchRecognizer>();
		gameObject.AddComponent<TapRecognizer>();
        gameObject.AddComponent<DragRecognizer>();
	}

    #region pinch

    private GameObject _pinchGo;
    private Vector3 _initScale = Vector3.one;
    /// <summary>
    /// The object's current scale becomes the baseline for the pinch limits.
    /// </summary>
    public void AddPinchListener(GameObject go)
    {
        _pinchGo = go;
        _initScale = go.transform.localScale;
    }

    public void RemovePinchListener()
    {
        _pinchGo = null;
    }

    private void OnPinch(PinchGesture gesture)
    {
        if (_pinchGo == null)
        {
            return;
        }

        float delta = gesture.Delta;
        // Each unit of delta adds 1% of the baseline scale; a delta of 10 on a baseline of 1 adds
        // 0.1. The result is then clamped to between 0.5 and 2 times the baseline, judged on the y
        // axis.
        _pinchGo.transform.localScale += (_initScale*delta*0.01f);
        float scaleY = _pinchGo.transform.localScale.y;
        if (scaleY > _initScale.y*2)
        {
            _pinchGo.transform.localScale = _initScale*2;
        }else if (scaleY < _initScale.y*0.5f)
        {
            _pinchGo.transform.localScale = _initScale * 0.5f;
        }   
    }
    #endregion


    private void OnSwipe(SwipeGesture gesture)
    {
    }

    #region drag

    private System.Action<float> _dragCallback;
    private bool _dragReverseY;
    private bool _dragReverseX;

    public void AddDragCallback(System.Action<float> callback)
    {
        _dragCallback = callback;
    }

    public void RemoveDragListener()
    {
        _dragCallback = null;
    }

    private void OnDrag(DragGesture gesture)
    {
        if (_dragCallback != null)
        {
            // Only the horizontal part of the drag is passed on.
            _dragCallback(gesture.DeltaMove.x);
        }
    }
    #endregion

    private Ray _ray;
    private RaycastHit _hitInfo;
    private GameObject _hitGo;

    private System.Action _tapCallback;

    /// <summary>
    /// Registering replaces any earlier callback; only one tap listener exists at a time.
    /// </summary>
    public void AddTapCallback(System.Action callback)
    {
        _tapCallback = callback;
    }

    public void RemoveTapCallback()
    {
        _tapCallback = null;
    }

    private void OnTap(TapGesture gesture)
    {
        if (_tapCallback == null)
        {
            return;
        }
        _tapCallback();
    }

    public void RemoveAllListener()
    {
        _pinchGo = null;
        _dragCallback = null;
        _tapCallback = null;
    }
}
