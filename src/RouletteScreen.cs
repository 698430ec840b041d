/*
 * Runs a spinning wheel as a state machine in _spinning: -1 waits, 0 spins at top speed, 1 spins
 * until the angle enters a stop window, 2 brakes and picks a slot, and 3 shows the result.
 * StopButton and Space advance the states, Update dispatches on the state each frame, and
 * rouletteSound clicks as the wheel passes division angles. When braking ends inside a slot, blink
 * flashes that slot, passes the discount choice to the store screen, opens it and deactivates this
 * screen, so OnEnable resets everything for the next visit.
 */
using System;
using System.Collections;
using UnityEngine;

public class RouletteScreen : UIScreen
{
	/// <summary>
	/// Degrees per second passed to Rotate about Vector3.forward; because it is negative, the
	/// wheel's z angle decreases while it spins.
	/// </summary>
	const float spintopspeed = -300f;
	
	[SerializeField]
    private Transform _roulette;

	[SerializeField]
	private UITexture[] _roulettet;
	
	[SerializeField]
	private DiscountStoreScreen _rouletteDiscountStore;
	[SerializeField]
	private UILabel _buttonText;

	[SerializeField]
	private UIButton _button;

	[SerializeField]
	private AudioSource _rouletteSource;

	[SerializeField]
	private AudioClip _rouletteClip;
	
	TopBarController _topBarController;
	
	public Action EventScreenClosed;

	int _spinning = -1;

	float zRotation;

	/// <summary>
	/// Pairs of z angles in degrees, (0,1), (2,3), (4,5) and (6,7), that bound the four slots
	/// tested by StopSpin and SpinStop.
	/// </summary>
	int[] spots = {73, 106, 144, 177, 252, 284, 323, 357};

	/// <summary>
	/// Z-angle thresholds that soundPointer walks down through in rouletteSound.
	/// </summary>
	int[] divisions = {360, 34, 71, 107, 143, 178, 215, 250, 287, 322};

	float spinspeed;

	bool _fortyPercent = true;

	int soundPointer;

	int _slot;

	void Awake()
	{
		_topBarController = FindObjectOfType<TopBarController>();
	}
	
	public override void Show()
	{
		// Activating the object first runs OnEnable, which resets the state, before the base show.
		gameObject.SetActive(true);
		
		base.Show();
	}

	void OnEnable()
    {
		// Each visit starts idle, with the button shown and every slot texture hidden.
		_button.gameObject.SetActive(true);

		_rouletteSource.pitch = 1f;

		_rouletteSource.Play();
	
        _spinning = -1;

		_topBarController.ShowCoins(false);

		foreach(UITexture tex in _roulettet)
		{
			tex.gameObject.SetActive(false);
		}
    }

	void StopSpin()
	{
		// Braking starts only inside a slot pair with 8 degrees trimmed from each end, for example
		// between 81 and 98 for 73 and 106. Outside those windows the wheel keeps turning at top
		// speed.
		if (_roulette.transform.rotation.eulerAngles.z > (spots[0] +8) && _roulette.transform.rotation.eulerAngles.z < (spots[1] -8)) 
		{
			_spinning = 2;
		} 
		else if (_roulette.transform.rotation.eulerAngles.z > (spots [2] + 8) && _roulette.transform.rotation.eulerAngles.z < (spots [3] - 8)) 
		{
			_spinning = 2;
		} 
		else if (_roulette.transform.rotation.eulerAngles.z > (spots [4] + 8) && _roulette.transform.rotation.eulerAngles.z < (spots [5] - 8)) 
		{
			 _spinning = 2;
		} 
		else if (_roulette.transform.rotation.eulerAngles.z > (spots [6] + 8) && _roulette.transform.rotation.eulerAngles.z < (spots [7] - 8)) 
		{
			_spinning = 2;
		} else 
		{
			_roulette.transform.Rotate (Vector3.forward, spintopspeed * Time.deltaTime);
		}
	}


	void SpinStop()
	{
		// spinspeed starts at -300 and rises by about 125 each second, so braking lasts about 2.4
		// seconds. The wheel turns roughly 300 × 2.4 / 2 ≈ 360 degrees, ending near the angle
		// where braking began.
		if (spinspeed < 0f) {
				spinspeed -= Time.deltaTime * -124.99999f;
				if (_rouletteSource.pitch>0f){
					// Pitch falls by half a unit per second while it is above zero.
					_rouletteSource.pitch -= Time.deltaTime / 2;
				}
				_roulette.transform.Rotate (Vector3.forward, spinspeed * Time.deltaTime);
		} else {
			// Once stopped, the angle is tested against the untrimmed slot ranges; slots 0 and 2
			// set _fortyPercent false, and slots 1 and 3 set it true. An angle outside all four
			// leaves the state at 2, so this test repeats each frame without moving the wheel.
			if (_roulette.transform.rotation.eulerAngles.z > spots [0] && _roulette.transform.rotation.eulerAngles.z < spots [1]) {
				_slot = 0;
				_fortyPercent=false;
				StartCoroutine("blink");
				_roulettet[0].gameObject.SetActive (true);
				_spinning = 3;
			} else if (_roulette.transform.rotation.eulerAngles.z > spots [2] && _roulette.transform.rotation.eulerAngles.z < spots [3]) {
				_slot=1;
				_fortyPercent=true;
				StartCoroutine("blink");
					_spinning = 3;
			} else if (_roulette.transform.rotation.eulerAngles.z > spots [4] && _roulette.transform.rotation.eulerAngles.z < spots [5]) {
				_slot=2;
				_fortyPercent=false;
				StartCoroutine("blink");
					_spinning = 3;
			} else if (_roulette.transform.rotation.eulerAngles.z > spots [6] && _roulette.transform.rotation.eulerAngles.z < spots [7]) {
				_slot=3;
				_fortyPercent=true;
				StartCoroutine("blink");
					_spinning = 3;
			} 
		}
	}

	void rouletteSound()
	{
		if (soundPointer != 0) {
				// Each time the falling angle drops below divisions[soundPointer], a click plays
				// and the pointer steps down. For example, pointer 9 clicks below 322 and then
				// waits for 287.
				if (_roulette.transform.rotation.eulerAngles.z < divisions [soundPointer]) {
					AudioSource.PlayClipAtPoint (_rouletteClip, Vector3.zero);
					soundPointer--;
				}
		} else if(soundPointer==0){
			// At pointer 0 the next click waits for the angle to wrap above 180, and the walk then
			// restarts at index 9.
			if (_roulette.transform.rotation.eulerAngles.z>180f){
				AudioSource.PlayClipAtPoint (_rouletteClip, Vector3.zero);
				soundPointer=9;
			}
		}
	}

	IEnumerator blink()
	{
			// Toggles the slot texture every 0.3 seconds and ends with it visible after seven
			// waits (2.1 seconds).
			_roulettet [_slot].gameObject.SetActive (true);
			yield return new WaitForSeconds (0.3f);
			_roulettet [_slot].gameObject.SetActive (false);
			yield return new WaitForSeconds (0.3f);
			_roulettet [_slot].gameObject.SetActive (true);
			yield return new WaitForSeconds (0.3f);
			_roulettet [_slot].gameObject.SetActive (false);
			yield return new WaitForSeconds (0.3f);
			_roulettet [_slot].gameObject.SetActive (true);
			yield return new WaitForSeconds (0.3f);
			_roulettet [_slot].gameObject.SetActive (false);
			yield return new WaitForSeconds (0.3f);
			_roulettet [_slot].gameObject.SetActive (true);
			yield return new WaitForSeconds (0.3f);
		// Hands the result to the store, opens the store and deactivates this screen.
		_rouletteDiscountStore.setDiscount(_fortyPercent);
			_rouletteDiscountStore.gameObject.SetActive (true);
			gameObject.SetActive (false);
	}


	public void StopButton()
	{
        // The first press starts the spin and relabels the button; the second hides the button and
        // starts the stop search at top speed. Presses in any other state do nothing.
        switch (_spinning)
        {
            case -1:
                _spinning = 0;
		        _buttonText.text = Localization.Get("LotteryStopLabel");
                break;

            case 0:
                _button.gameObject.SetActive(false);
                spinspeed = spintopspeed;
				_spinning=1;
                break;
        }
	}

    void Update()
    {
		Quaternion angles = transform.rotation;

        switch (_spinning)
        {
			case - 2:
				angles = _roulette.transform.rotation;
				Debug.Log(angles.eulerAngles.z);
			break;

			case - 1:
				// Keeps the wheel audio silent while waiting, after OnEnable started it at pitch
				// 1.
				_rouletteSource.pitch = 0f;
			break;

			case 0:	
				rouletteSound();
				_roulette.transform.Rotate (Vector3.forward, spintopspeed * Time.deltaTime);

				// Space does what the second StopButton press does, without hiding the button.
				if (Input.GetKeyDown(KeyCode.Space)) {
					spinspeed = spintopspeed;
					_spinning = 1;
				}
			break;

			//estado detectando que hay un quadrant 
			case 1:
				StopSpin ();
				rouletteSound();
			break;

			case 2:
				
				SpinStop ();
				rouletteSound ();

				// Space abandons braking and spins again, hiding any lit slot and stopping its
				// blink.
				if (Input.GetKeyDown (KeyCode.Space)) {
					StopAllCoroutines();
					foreach(UITexture tex in _roulettet)
					{
						tex.gameObject.SetActive(false);
					}
					_spinning = 0;
				}
			
			break;
			// detenido
			case 3:
				if (Input.GetKeyDown (KeyCode.Space)) {
					// Stops the blink (this screen's only coroutine), which would open the store and
					// close the screen mid-spin.
					StopAllCoroutines();
					foreach (UITexture tex in _roulettet) {
						tex.gameObject.SetActive (false);
					}

					_spinning = 0;
				}
			break;
		}
    }
}
