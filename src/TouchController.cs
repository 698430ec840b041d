using UnityEngine;

public class TouchController : MonoBehaviour 
{
	// Checking the touch input and sending messages to listeners.
	#region Properties
	// Here we declare our events
	// Other classes can "subscribe" to these events
	public System.Action<Vector2> EventTouchMoved;
	public System.Action<Vector2> EventTouchStarted;
	public System.Action EventTouchReleased;	
	
	// Where we hold the delta of every drag
	private	Vector2 _delta;
    #endregion

    private void Start()
	{
		FirstClick = true;
        _delta = Vector2.zero;
    }

    Vector3 MouseStart;
    bool FirstClick;
    bool ClickUI;
	/// <summary>
	/// Input is read only while the SDK's isPause flag is set. Each call reads the mouse.
	/// </summary>
	private void LateUpdate () 
	{
        if (SingleData<UnityCallSDK>.Instance.isPause)
            ProcessMouse();
    }


	void ProcessTouch()
	{
		if(Input.touchCount <= 0)
			return;
		
		// moveValue stays zero outside the Moved phase, so the lerp eases _delta back toward zero.
		// At 60 fps the factor is about 0.17 per frame.
		Vector2 moveValue = Vector2.zero;
		Touch t = Input.touches[0];
		
		// Which phase are we currently at?
		// Let's start processing the touch
		switch(t.phase)
		{
		case TouchPhase.Began:
			// if this is the first moment we touch the screen, set the deltaTouch to zero
			_delta = Vector2.zero;
			
			// Call an event, saying that we just touched the screen
			// Other classes who are subscribed to this event will know our current touch position t.position
			if(EventTouchStarted != null)
				EventTouchStarted(t.position);
			break;
		case TouchPhase.Ended:
        case TouchPhase.Canceled:
            // Call an event, saying that we released the touch
            if (EventTouchReleased != null)
				EventTouchReleased();				
			break;
		case TouchPhase.Moved:
            // We pass the amount of movement on the screen as a parameter
            moveValue = t.deltaPosition;
            break;
        }

        //delta smoothly lerping back to zero
        _delta = Vector2.Lerp(_delta, moveValue, Time.deltaTime * 10);

        // The touch was moves, send a message to the camera to rotate
        // We pass the amount of movement on the screen as a parameter
        if (EventTouchMoved != null)
            EventTouchMoved(_delta);
    }
	
	void ProcessMouse()
	{
        if (!SingleData<UnityCallSDK>.Instance.isPause)
            return;

        if (Input.GetMouseButton(0))
        {
            // The first frame of a press only records the start position and sends no move.
            if (FirstClick)
            {
                // A press that begins over an NGUI widget skips the start and move events until
                // the button is released.
                if (UICamera.Raycast(new Vector3(Input.mousePosition.x, Input.mousePosition.y)))
                {
                    ClickUI = true;
                }
                MouseStart = Input.mousePosition;
                FirstClick = false;

                _delta = Vector2.zero;

                if (!ClickUI)
                {
                    if (EventTouchStarted != null)
                        EventTouchStarted(new Vector2(MouseStart.x, MouseStart.y));
                }
                return;
            }

            if (ClickUI)
                return;

            Vector3 offset = Input.mousePosition - MouseStart;
            // Movement since the previous frame, scaled by 0.1. A 30 px drag gives 3.
            _delta = new Vector2(offset.x * 0.1f, offset.y * 0.1f);
            // Start is moved up each frame so every event carries per-frame movement, not the
            // total drag.
            MouseStart = Input.mousePosition;
            if (EventTouchMoved != null)
                EventTouchMoved(_delta);

        }
        else
        {
            // The release event fires after any press, including one that began over UI.
            if (!FirstClick)
            {
                if (EventTouchReleased != null)
                    EventTouchReleased();
            }
            ClickUI = false;
            FirstClick = true;
            _delta = Vector2.zero;
        }
    }
}
