/*
 * Drives a Unity aircraft on top of an Aircraft component. Awake caches child engines, wheels,
 * brakes and control surfaces, and the public methods forward throttle, steering, brake, gear and
 * aerofoil input to their controllers. Each Update sums wheel ground hits to track peak g-force
 * and water contact, and raycasts down for a relative altitude. Both feed CheckStateChange, which
 * moves a State value through taxi, takeoff, flight, landing and crash; changes made there and in
 * GotoCrashedState go through StateChanged. Landing on or lifting off water switches a shared set
 * of wake, spray and buoyancy effects, plus the _inWater flag that Update and FixedUpdate both
 * read. Drop zones, timed drops, cutscene interpolation, pause/resume and snapshot restore work on
 * the same state.
 */
using System;
using System.Collections.Generic;
using Framework;
using UnityEngine;
using Random = UnityEngine.Random;


[RequireComponent(typeof(Aircraft))]
public class Airplane : MonoBehaviour
{
	#region Consts

	/// <summary>
	/// Hits every layer except 2, 5, 8 and 19. Used by the 15-unit downward ray that places the
	/// water splash under the plane.
	/// </summary>
	public static readonly int WaterEffectCollisionMask = ~( ( 1 << 2 ) | ( 1 << 5 ) | ( 1 << 8 ) | ( 1 << 19 ) );
	/// <summary>
	/// Same layer exclusion, used by CalculateRelativeAltitude so those layers never count as
	/// ground below the plane.
	/// </summary>
	public static readonly int AltitudeCollisionMask = ~( ( 1 << 2 ) | ( 1 << 5 ) | ( 1 << 8 ) | ( 1 << 19 ) );
	public static readonly int WaterLayer = 4;
	/// <summary>
	/// Single-bit mask for the water layer; the collision handlers compare against WaterLayer
	/// itself.
	/// </summary>
	public static readonly int WaterCollisionMask = 1 << WaterLayer;

	/// <summary>
	/// Seconds after Reset during which CheckStateChange only counts down and leaves the state at
	/// None.
	/// </summary>
	private const float InitialStabilizeDelay = 3f;
	/// <summary>
	/// The sound barrier effect switches on strictly between these two airspeeds and, with a 2-knot
	/// margin, off outside 657..674.
	/// </summary>
	private const float SoundBarrierStartKnots = 659f;
	private const float SoundBarrierEndKnots = 672f;

	#endregion

	#region SerializedFields

	/// <summary>
	/// Peak g-force above which CheckStateChange forces State.Crashed; it is compared against the
	/// integer _maxGforce.
	/// </summary>
	[SerializeField] private float _maxGForceCrash;
	[SerializeField] private Exploder _groundExploder;
	[SerializeField] private Exploder _waterExploder;

	[SerializeField] private GameObject _visual;
	[SerializeField] private ParticleSystem _speedEffect;
	[SerializeField] private ParticleSystem _waterEffect;
	[SerializeField] private ParticleSystem _engineFireEffect;
	[SerializeField] private ParticleSystem _boatWake;
	[SerializeField] private ParticleSystem _leftWheelSpray;
	[SerializeField] private ParticleSystem _rightWheelSpray;
	[SerializeField] private ParticleSystem _leftWheelWake;
	[SerializeField] private ParticleSystem _rightWheelWake;
	[SerializeField] private ParticleSystem _dropsSpray;
	[SerializeField] private GameObject _soundBarrierEffect;
	[SerializeField] private Transform _dropAnchor;
	[SerializeField] private AnimationToggle _dropGateToggle;
	/// <summary>
	/// Each of these three arrays receives the matching argument of SetAerofoils, gated by the
	/// AileronEnabled, ElevatorEnabled and RudderEnabled flags.
	/// </summary>
	[SerializeField] private ControlSurface[] _aileronsControlSurface;
	[SerializeField] private ControlSurface[] _elevatorsControlSurface;
	[SerializeField] private ControlSurface[] _ruddersControlSurface;


	[SerializeField] private AirplaneController.ControllerConfig _config;
	[SerializeField] private RotateChildren _rotateBasedOnSpeed;
	/// <summary>
	/// Maps airspeed in knots to the Rotate value of _rotateBasedOnSpeed every frame.
	/// </summary>
	[SerializeField] private AnimationCurve _rotationCurve;
	/// <summary>
	/// Jet effects start at this airspeed and stop only once the speed is 10 knots below it.
	/// </summary>
	[SerializeField] private float _enableJetEffectAtSpeed = 200;
	[SerializeField] private ParticleSystem[] _jetEngineEffect;

	[SerializeField] private Framework.AudioClipInfo _crashSound;

	/// <summary>
	/// When set, brakes act as a constant backward force in FixedUpdate instead of pressing the
	/// wheel brake controllers.
	/// </summary>
	[SerializeField] private bool _airBrake;

	[SerializeField] private FakeBuoyance _bouyance;
	[SerializeField] private ParticleSystem _rippleEffect;
	[SerializeField] private GameObject _ridingOnWaterSFX;

	/// <summary>
	/// Swapped by SwitchAmphibiusMode: land objects are active when _isWater is false, water
	/// objects when it is true.
	/// </summary>
	[SerializeField] private GameObject[] _objectsIsLand;
	[SerializeField] private GameObject[] _objectsIsWater;

	[SerializeField] private Powerup _powerUp;

	#endregion

	#region PrivateFields

	private Transform _transform;
	private Rigidbody _rootRigidbody;
	/// <summary>
	/// True while the water wake effects are on; set only by HasLandedOnWater and cleared by
	/// HasTakenOffFromWater and ResetEffects.
	/// </summary>
	private bool _inWater = false;
	private float _currentThrotleValue;
	/// <summary>
	/// For amphibious planes this follows the landing gear (gear down means false); otherwise it
	/// comes from the selected airplane.
	/// </summary>
	private bool _isWater = false;
	private bool _isAmphibius = false;
	private TriggerHelper _achievementTrigger;


	// Components cached for optimization
	private Engine[] _engines;
	private SteerableNosewheel[] _steerableWheels;
	private WheelBrake[] _brakeWheels;
	private WheelCollider[] _wheelsCollider;
	private WheelHit _wheelHit;
	private LandingGear _landingGear;

	/// <summary>
	/// Highest per-frame g-force since the last ResetMaxGForce, rounded up.
	/// </summary>
	private int _maxGforce;

	private State _currentState;
	private Vector3 savedVelocity;
	private Vector3 savedAngularVelocity;
	private bool _paused;
	private bool _stabilized;
	/// <summary>
	/// Counts down from InitialStabilizeDelay in game time.
	/// </summary>
	private float _stabilizeDelay;
	private RaycastHit _hitInfo;
	private bool _crashedInWater;
	private DropObject _dropObject;
	/// <summary>
	/// Only meaningful while _dropObject is non-null; ExitDropZone clears the object but leaves
	/// this value in place.
	/// </summary>
	private DropMissionObjective.DropZone _dropZone;
	/// <summary>
	/// Smoothed altitude above ground, lagging behind the raw raycast result.
	/// </summary>
	private float _relativeAltitude;
	/// <summary>
	/// Timed-drop state: _droppingTimer accumulates game time, a drop fires each time it reaches
	/// _dropInterval, and _dropped counts fired attempts up to _nDrops.
	/// </summary>
	private bool _droppingObjects;
	private float _dropInterval;
	private int _nDrops;
	private float _droppingTimer;
	private int _dropped;
	private Transform _startCutscenePosition;
	private Transform _endCutscenePosition;
	private float _cutseneTimer;
	private float _cutseneTimerTotal;
	/// <summary>
	/// Latched flag that gives the sound barrier effect hysteresis across frames.
	/// </summary>
	private bool _breakingSound;

	#endregion

	#region Events

	/// <summary>
	/// Receives the airplane, the previous state and the new state.
	/// </summary>
	public System.Action<Airplane, Airplane.State, Airplane.State> EventStateChanged;
	public System.Action EventEnterDropZone;
	public System.Action EventExitDropZone;
	public System.Action<DropObject> EventObjectDropped;

	#endregion

	#region PropertiesAndEnums

	public GameObject Model
	{
		get { return _visual; }
	}

	public Rigidbody Rigidbody
	{
		get { return _rigidbody; }
	}

	public string PowerUpName
	{
		get { return _powerUp == null ? null : _powerUp.Name; }
	}

	public Aircraft Aircraft { get; private set; }

	public AirplaneController.ControllerConfig Config
	{
		get { return _config; }
	}

	public bool LandingGearEnabled { get; private set; }
	public bool EnginesEnabled { get; private set; }
	public bool BrakesEnabled { get; private set; }

	public float DropZoneDistanceFactor
	{
		// Outside a drop zone this reports 1; inside one it passes the horizontal position (x, z)
		// to the zone.
		get { return _dropObject != null ? _dropZone.DistanceFactor( new Vector2( this.transform.position.x, this.transform.position.z ) ) : 1.0f; }
	}

	public bool IsInsideDropZone
	{
		get { return _dropObject != null; }
	}

	public bool SteerEnabled { get; set; }

	public bool Stabilized
	{
		get { return _stabilized; }
	}

	public bool AileronEnabled { get; set; }
	public bool ElevatorEnabled { get; set; }
	public bool RudderEnabled { get; set; }

	public enum State
	{
		None,
		Landed,
		Taxing,
		Takeoff,
		Landing,
		GainAltitude,
		Flying,
		Crashed,
		Cutscene,
		LandingReduceSpeed
	}

	public bool IsWater
	{
		get { return _isWater; }
	}

	public bool LandOnWater
	{
		// Amphibious planes count as able to land on water even while their gear is down.
		get { return _isWater || _isAmphibius; }
	}

	public Vector3 Position
	{
		get { return _transform.position; }
	}
	

	#endregion

	/// <summary>
	/// Caches components once. Reset at the end needs the serialized references,
	/// Aircraft.AircraftCamera and App.User.SelectedAirplane to be available.
	/// </summary>
	private void Awake()
	{
		Aircraft               = GetComponent<Aircraft>();
		_engines               = GetComponentsInChildren<Engine>();
		_steerableWheels       = GetComponentsInChildren<SteerableNosewheel>( true );
		_brakeWheels           = GetComponentsInChildren<WheelBrake>( true );
		_wheelsCollider        = GetComponentsInChildren<WheelCollider>( true );
		_landingGear           = GetComponent<LandingGear>();
		_transform             = transform;
		// The rigidbody on the hierarchy root, whose velocity SwitchAmphibiusMode preserves; it is
		// separate from _rigidbody on this object.
		_rootRigidbody         = transform.root.GetComponent<Rigidbody>();
		_rigidbody = GetComponent<Rigidbody>();
		_camera = Aircraft.AircraftCamera.GetComponent<Camera>();
		_achievementTrigger    = new TriggerHelper();
		_achievementTrigger.ResultEvent        = OnAchievementTrigger;

		Reset();
	}

	/// <summary>
	/// Returns the plane to its start: state None, unstabilized with a fresh 3-second delay, gear
	/// down, engines and brakes off, peak g cleared and water effects hidden. Water and amphibious
	/// mode are re-read from the selected airplane, and an amphibious plane starts in land mode
	/// because the gear starts down.
	/// </summary>
	public void Reset()
	{
		if( _powerUp != null )
		{
			_powerUp.Reset();
		}

		_currentState         = State.None;
		_paused               = false;
		_stabilized           = false;
		_stabilizeDelay       = InitialStabilizeDelay;
		_hitInfo              = new RaycastHit();
		_crashedInWater       = false;
		ResetMaxGForce();
		LandingGearEnabled = true;
		EnginesEnabled     = false;
		BrakesEnabled      = false;

		if( _visual != null && _groundExploder != null )
		{
			_visual.SetActive( true );
			_groundExploder.gameObject.SetActive( false );
		}


		_isWater = App.User.SelectedAirplane.IsWater;
		_isAmphibius = App.User.SelectedAirplane.IsAmphibius;
		if (_isAmphibius) {
			_isWater = false;
			SwitchAmphibiusMode ();
		}

		ResetEffects();

		SteerEnabled  = true;
		AileronEnabled        = true;
		ElevatorEnabled       = true;
		RudderEnabled         = true;
	}

	/// <summary>
	/// Hides the wake, spray, sound-barrier and ripple effects and clears _inWater. It leaves the
	/// buoyancy and riding-on-water sound alone, which HasTakenOffFromWater also switches off.
	/// </summary>
	private void ResetEffects()
	{
		if( _boatWake != null )
		{
			_boatWake.gameObject.SetActive( false );
		}

		if( _leftWheelSpray != null )
		{
			_leftWheelSpray.gameObject.SetActive( false );
		}

		if( _rightWheelSpray != null )
		{
			_rightWheelSpray.gameObject.SetActive( false );
		}

		if( _leftWheelWake != null )
		{
			_leftWheelWake.gameObject.SetActive( false );
		}

		if( _rightWheelWake != null )
		{
			_rightWheelWake.gameObject.SetActive( false );
		}

		if( _dropsSpray != null )
		{
			_dropsSpray.gameObject.SetActive( false );
		}

		if( _soundBarrierEffect != null )
		{
			_soundBarrierEffect.gameObject.SetActive( false );
		}

		if( _rippleEffect != null )
		{
			_rippleEffect.gameObject.SetActive( false );
		}

		_inWater = false;
	}


	[ContextMenu( "Inertia Tensor" )]
	private void PrintInertiaTensor()
	{
		UnityEngine.Debug.Log( GetComponent<Rigidbody>().inertiaTensor );
	}

	/// <summary>
	/// Invoked as the trigger helper's result event; registers the water-landing achievement with
	/// value 100.
	/// </summary>
	private void OnAchievementTrigger()
	{
		App.Achievements.RegisterAchievement( Social.AchievementManager.AchievementType.WaterLanding, 100 );
	}

	private void Update()
	{
		// Runs even while paused, so a pending gear press is still released.
		CheckTogleInput();

		if( _paused )
		{
			return;
		}

		// Uses the smoothed altitude from the previous frame: above 4 units the near plane moves
		// out to 2, otherwise it is 0.3.
		if ( _relativeAltitude > 4 )
		{
			_camera.nearClipPlane = 2;
		}
		else
		{
			_camera.nearClipPlane = 0.3f;
		}

	
		// During a cutscene the physics-based logic is skipped. t runs from 1 to 0, so the pose
		// moves from the start transform to the end one; since Lerp clamps t, the plane stays at
		// the end once the timer goes negative.
		if( _currentState == State.Cutscene )
		{
			_cutseneTimer -= Time.deltaTime;

			float t = _cutseneTimer / _cutseneTimerTotal;
			transform.position = Vector3.Lerp( _endCutscenePosition.position, _startCutscenePosition.position, t );
			transform.rotation = Quaternion.Lerp( _endCutscenePosition.rotation, _startCutscenePosition.rotation, t );
			return;
		}

		float force = 0;
		bool hasForce = false;
		bool waterCollision = false;

		// Sums the ground-hit force of every touching wheel; any wheel touching the water layer
		// marks the frame as a water contact.
		foreach( var wheel in _wheelsCollider )
		{
			if( wheel.GetGroundHit( out _wheelHit ) )
			{
				force += _wheelHit.force;
				hasForce = true;
				if (_wheelHit.collider.gameObject.layer == Airplane.WaterLayer) {
					waterCollision = true;
				}
			}
		}

		// With no wheel touching anything, a plane that was on water counts as airborne again.
		if( hasForce )
		{
			HandleWheelCollision( waterCollision );
		}
		else if(_inWater)
		{
			HasTakenOffFromWater();
		}

		// Total wheel load divided by weight, rounded up. For example, mass 1000, gravity 9.81 and
		// 29430 N give exactly 3, while 29500 N gives 4. With no contact the force is 0.
		int gForce = Mathf.CeilToInt( force / _rigidbody.mass / Physics.gravity.magnitude );
		_maxGforce = Mathf.Max( _maxGforce, gForce );

		if( _speedEffect != null)
		{
			if ( Aircraft.GetAirspeedKnots() > 60 )
			{
				// Particle speed follows airspeed but is held between 60 and 80.
				_speedEffect.startSpeed = Mathf.Clamp( Aircraft.GetAirspeedKnots(), 60f, 80f );
				if( !_speedEffect.gameObject.activeInHierarchy )
				{
					_speedEffect.gameObject.SetActive( true );
				}
			}
			else if( _speedEffect.gameObject.activeInHierarchy )
			{
				_speedEffect.gameObject.SetActive( false );
			}
		}


		if ( _soundBarrierEffect != null )
		{
			// Latches on when airspeed enters the open range (659, 672) and unlatches only below
			// 657 or above 674. For example, 665 turns it on, 673 keeps it on, and 675 turns it
			// off.
			if ( !_breakingSound &&
				 Aircraft.GetAirspeedKnots() > SoundBarrierStartKnots &&
				 Aircraft.GetAirspeedKnots() < SoundBarrierEndKnots )
			{
				_breakingSound = true;
			}

			if ( _breakingSound )
			{
				if ( Aircraft.GetAirspeedKnots() < (SoundBarrierStartKnots - 2 ) ||
					 Aircraft.GetAirspeedKnots() > (SoundBarrierEndKnots   + 2) )
				{
					_breakingSound = false;
				}
			}

			if ( _breakingSound )
			{
				if ( !_soundBarrierEffect.activeInHierarchy )
				{
					_soundBarrierEffect.SetActive( true );
				}
			}
			else if ( _soundBarrierEffect.activeInHierarchy )
			{
				_soundBarrierEffect.SetActive( false );
			}
		}


		// The raw altitude drives the state and the water effect this frame; the smoothed copy is
		// only updated afterwards.
		float relativeAltitude = CalculateRelativeAltitude();
		CheckStateChange( relativeAltitude );
		CheckWaterEffect();

		// Exponential smoothing toward the raw value, closing roughly the whole gap per second of
		// game time.
		_relativeAltitude = Mathf.Lerp( _relativeAltitude, relativeAltitude, GameTime.DeltaTime );

		if( _rotateBasedOnSpeed != null )
		{
			_rotateBasedOnSpeed.Rotate = _rotationCurve.Evaluate( Aircraft.GetAirspeedKnots() );
		}

		// With the default of 200, the effects play from 200 knots and keep playing until the
		// speed falls below 190.
		if( _jetEngineEffect.Length != 0 )
		{
			if( Aircraft.GetAirspeedKnots() >= _enableJetEffectAtSpeed )
			{
				foreach( var effect in _jetEngineEffect )
				{
					if( !effect.isPlaying )
					{
						effect.Play();
					}
				}
			}
			else if ( Aircraft.GetAirspeedKnots() < _enableJetEffectAtSpeed -10 )
			{
				foreach( var effect in _jetEngineEffect )
				{
					if( effect.isPlaying )
					{
						effect.Stop();
					}
				}
			}
		}

		// A drop fires once per interval. Each attempt counts toward _nDrops, even when DropObject
		// returns early outside a drop zone.
		if( _droppingObjects )
		{
			_droppingTimer += GameTime.DeltaTime;
			if( _droppingTimer >= _dropInterval )
			{
				DropObject();
				++_dropped;
				if( _dropped >= _nDrops)
				{
					_droppingObjects = false;
				}
				_droppingTimer = 0;
			}
		}

		// speedMult is airspeed as a fraction of the selected plane's CruiseSpeedEnd. For example,
		// 50 knots with CruiseSpeedEnd 100 gives 0.5: audio volume 0.5 (held within 0.3..0.7), a
		// wake and drop spray of 50, and 10 for each wheel effect. Ripples emit only when nearly
		// stopped, below 1% of that speed.
		if ( _inWater )
		{
			float speedMult = Aircraft.GetAirspeedKnots() / App.User.SelectedAirplane.CruiseSpeedEnd;
			bool needRipple = ( speedMult < 0.01f );
			_rippleEffect.emissionRate = needRipple ? 1 : 0;

			_ridingOnWaterSFX.GetComponent<AudioSource>().volume = Mathf.Min( speedMult, 0.7f );
			_ridingOnWaterSFX.GetComponent<AudioSource>().volume = Mathf.Max( _ridingOnWaterSFX.GetComponent<AudioSource>().volume, 0.3f );
			_boatWake.emissionRate = (int) (speedMult * 100);
			_leftWheelWake.emissionRate = (int) (speedMult * 20);
			_rightWheelWake.emissionRate = (int) (speedMult * 20);
			_leftWheelSpray.emissionRate = (int) (speedMult * 20);
			_rightWheelSpray.emissionRate = (int) (speedMult * 20);
			_dropsSpray.emissionRate = (int) (speedMult * 100);

			// Feeds the near-stopped condition to the achievement trigger every frame while on
			// water.
			_achievementTrigger.CheckCondition( needRipple );
		}
	}

	/// <summary>
	/// Only while Flying and off the water: a ray up to 15 units down places the splash one unit
	/// above the hit point, and shows it only if the hit belongs to the water layer.
	/// </summary>
	private void CheckWaterEffect()
	{
		if( _currentState == State.Flying )
		{
			if( !_inWater && Physics.Raycast( transform.position, Vector3.down, out _hitInfo, 15, Airplane.WaterEffectCollisionMask) )
			{
				_waterEffect.transform.position = _hitInfo.point + Vector3.up;
				_waterEffect.gameObject.SetActive( _hitInfo.collider.gameObject.layer == Airplane.WaterLayer );
			}
			else
			{
				_waterEffect.gameObject.SetActive( false );
			}
		}
		else if(_waterEffect.gameObject.activeInHierarchy)
		{
			_waterEffect.gameObject.SetActive( false );
		}
	}

	/// <summary>
	/// Derives the next state from the current one, airspeed and altitude, then applies the brake
	/// and g-force overrides. A resulting change is reported once through StateChanged.
	/// </summary>
	private void CheckStateChange( float relativeAltitude )
	{
		State state = _currentState;

		// Until stabilized nothing else runs. The check comes before the decrement, so the flag is
		// set on the first frame after the delay has passed, and the g-force peak from spawning or
		// settling is discarded.
		if( _stabilized == false )
		{
			if( _stabilizeDelay <= 0 )
			{
				_stabilized = true;
				ResetMaxGForce();
			}

			_stabilizeDelay -= GameTime.DeltaTime;
			return;
		}

		// Crashed is final here; only Reset or RestoreSnapshot assign another state.
		if( _currentState == State.Crashed )
		{
			return;
		}

		// Speed decides first: a stopped plane is Landed, under 20 knots is Taxing, and a faster
		// plane that was Taxing or Landed becomes Takeoff. Other states carry over.
		if( Aircraft.GetStopped() )
		{
			state = State.Landed;
		}
		else if( Aircraft.GetAirspeedKnots() < 20 )
		{
			state = State.Taxing;
		}
		else if ( state == State.Taxing || state == State.Landed )
		{
			state = State.Takeoff;
		}

		// Altitude then overrides: above 4 is always Flying. Between 2 and 4, Takeoff becomes
		// GainAltitude and Flying becomes Landing; at 2 or below, Flying becomes Landing. For
		// example, 30 knots from Taxing at altitude 3 ends as GainAltitude.
		if( relativeAltitude > 4 )
		{
			state = State.Flying;
		}
		else if( relativeAltitude > 2 )
		{
			if( state == State.Takeoff )
			{
				state = State.GainAltitude;
			}
			else if( state == State.Flying )
			{
				state = State.Landing;
			}
		}
		else if( state == State.Flying )
		{
			state = State.Landing;
		}


		// Braking within one unit of the ground turns Landing or Taxing into LandingReduceSpeed.
		if ( BrakesEnabled && relativeAltitude < 1)
		{
			if (state == State.Landing || state == State.Taxing)
			{
				state = State.LandingReduceSpeed;
			}
		}


		// Exceeding the crash threshold overrides everything; being on water at that moment
		// selects the water explosion.
		if ( GetMaxGforce() > _maxGForceCrash )
		{
			if ( _inWater )
			{
				_crashedInWater = true;
			}
			state = State.Crashed;
		}

		if( state != _currentState )
		{
			State previousState = _currentState;
			_currentState       = state;
			StateChanged( previousState, _currentState );
		}

	}


	/// <summary>
	/// Wheel contact rules: a water plane touching water lands, a land plane touching water
	/// crashes, and a water plane whose wheels touch non-water ground crashes. Amphibious planes
	/// follow the same rules, with _isWater set by the gear.
	/// </summary>
	private void HandleWheelCollision( bool waterCollision )
	{
		if(waterCollision)
		{
			if( _isWater )
			{
				HasLandedOnWater();
			}
			else
			{
				_crashedInWater = waterCollision;
				GotoCrashedState();
			}
		}
		else
		{
			if( _isWater )
			{
				GotoCrashedState();
			}
		}
	}

	/// <summary>
	/// Classifies only the first contact point. Wheel-on-ground is ignored for land planes and is a
	/// crash for water planes; wheel-on-water lands a water plane; every other contact crashes,
	/// with the water layer choosing the explosion.
	/// </summary>
	private void OnCollisionEnter( Collision collision )
	{
		if( collision.contacts.Length != 0 )
		{
			var thisCollider  = collision.contacts[0].thisCollider;
			var otherCollider = collision.contacts[0].otherCollider;
			bool waterCollision = ( thisCollider.gameObject.layer == Airplane.WaterLayer ) || ( otherCollider.gameObject.layer == Airplane.WaterLayer );

			if( !waterCollision && ( thisCollider is WheelCollider || otherCollider is WheelCollider ) )
			{
				if( !_isWater )
				{
					return;
				}

				GotoCrashedState();
			}
			else if( waterCollision && ( thisCollider is WheelCollider || otherCollider is WheelCollider ) && _isWater )
			{
				HasLandedOnWater();
			}
			else
			{
				_crashedInWater = waterCollision;
				GotoCrashedState();
			}
		}
		else
		{
			// Without contact points only water matters: a water plane not already showing its
			// wake lands, and anything else crashes into the water.
			bool waterCollision = collision.gameObject.layer == WaterLayer;
			if( waterCollision )
			{
				if( _isWater && !_boatWake.gameObject.activeInHierarchy )
				{
					HasLandedOnWater();
				}
				else
				{
					_crashedInWater = waterCollision;
					GotoCrashedState();
				}
			}
		}
	}

	/// <summary>
	/// Leaving the water layer lifts a water plane off the surface.
	/// </summary>
	private void OnCollisionExit( Collision collision )
	{
		if( collision.gameObject.layer == WaterLayer)
		{
			if( _isWater )
			{
				HasTakenOffFromWater();
			}
		}
	}

	/// <summary>
	/// The active state of the boat wake doubles as the on-water guard, so repeated contacts switch
	/// the effects, sound and buoyancy on only once.
	/// </summary>
	private void HasLandedOnWater()
	{
		if( !_boatWake.gameObject.activeInHierarchy )
		{
			_boatWake.gameObject.SetActive( true );
			_leftWheelSpray.gameObject.SetActive( true );
			_leftWheelWake.gameObject.SetActive( true );
			_rightWheelWake.gameObject.SetActive( true );
			_rightWheelSpray.gameObject.SetActive( true );
			_dropsSpray.gameObject.SetActive( true );
			_rippleEffect.gameObject.SetActive( true );
			_ridingOnWaterSFX.SetActive( true );
			_bouyance.ShouldPlay( true );

			_inWater = true;
		}
	}

	/// <summary>
	/// Mirror of HasLandedOnWater, guarded by the same wake state.
	/// </summary>
	private void HasTakenOffFromWater()
	{
		if( _boatWake.gameObject.activeInHierarchy )
		{
			_boatWake.gameObject.SetActive( false );
			_leftWheelSpray.gameObject.SetActive( false );
			_leftWheelWake.gameObject.SetActive( false );
			_rightWheelWake.gameObject.SetActive( false );
			_rightWheelSpray.gameObject.SetActive( false );
			_dropsSpray.gameObject.SetActive( false );
			_rippleEffect.gameObject.SetActive( false );
			_ridingOnWaterSFX.SetActive( false );
			_bouyance.ShouldPlay( false );

			_inWater = false;
		}
	}

	/// <summary>
	/// Only when a fire effect is assigned: shakes the camera, reverses the first engine and shows
	/// the fire. Needs at least one Engine child.
	/// </summary>
	public void EngineFail()
	{
		if( _engineFireEffect != null )
		{
			Aircraft.AircraftCamera.Shake( 0.01f, 0.2f, 10.0f );
			_engines[0].Reverse( true );
			_engineFireEffect.gameObject.SetActive( true );
		}
	}

	/// <summary>
	/// Freezes the body and stops the engines first; the visual swap happens only when the model
	/// and both exploders are assigned.
	/// </summary>
	public void Explode( bool water = false )
	{
		StopMovement();
		StopEngines();
		_waterEffect.gameObject.SetActive( false );

		if( _visual != null && _groundExploder != null && _waterExploder != null)
		{
			_visual.SetActive( false );
			if( water )
			{
				_waterExploder.gameObject.SetActive( true );
			}
			else
			{
				_groundExploder.gameObject.SetActive( true );
			}
		}
	}

	/// <summary>
	/// Holding a non-null drop object is what marks the plane as inside a zone for
	/// IsInsideDropZone, DropZoneDistanceFactor and the private DropObject.
	/// </summary>
	public void EnterDropZone( DropObject dropObject, DropMissionObjective.DropZone dropZone )
	{
		_dropZone   = dropZone;
		_dropObject = dropObject;

		if( _dropGateToggle != null )
		{
			_dropGateToggle.PlayForward();
		}

		if( EventEnterDropZone != null )
		{
			EventEnterDropZone();
		}
	}

	public void ExitDropZone()
	{
		_dropObject = null;

		if( _dropGateToggle != null )
		{
			_dropGateToggle.PlayBackward();
		}

		if( EventExitDropZone != null )
		{
			EventExitDropZone();
		}
	}

	/// <summary>
	/// Schedules a burst. The timer starts full, so the first drop happens on the next Update and
	/// then one per interval, with at least one in total. For example, (3, 0.5) drops at once,
	/// after 0.5 s and after 1 s.
	/// </summary>
	public void DropObject( int objects, float interval )
	{
		_nDrops          = Mathf.Max(  1, objects );
		_dropInterval    = interval;
		_droppingObjects = true;
		_droppingTimer   = _dropInterval;
		_dropped = 0;
	}

	/// <summary>
	/// Spawns a copy of the zone's drop object at the anchor with the template's rotation. The copy
	/// is optionally parented to the anchor and given this body's velocity, then reported to
	/// listeners.
	/// </summary>
	private void DropObject()
	{
		if( _dropObject == null )
		{
			return;
		}

		var drop = Instantiate( _dropObject.gameObject, _dropAnchor.position, _dropObject.transform.rotation );
		if( _dropObject.KeepAttached )
		{
			drop.transform.parent = _dropAnchor;
		}

		if( _dropObject.KeepVelocity )
		{
			drop.GetComponent<Rigidbody>().velocity = GetComponent<Rigidbody>().velocity;
		}

		if( EventObjectDropped != null )
		{
			EventObjectDropped( drop.GetComponent<DropObject>() );
		}
	}


	/// <summary>
	/// Plays the crash sound, hides the sound barrier effect and reports the change once; repeated
	/// calls while Crashed do nothing.
	/// </summary>
	private void GotoCrashedState()
	{
		if( _currentState != State.Crashed )
		{
			GetComponent<AudioSource>().PlayOneShot( _crashSound );

			if( _soundBarrierEffect != null )
			{
				_soundBarrierEffect.SetActive( false );
			}

			State previousState = _currentState;
			_currentState = State.Crashed;
			StateChanged( previousState, _currentState );
		}
	}

	public void EnableControl( bool enable )
	{
		Aircraft.EnableControl( enable );
	}

	/// <summary>
	/// The explosion happens before listeners and the power-up hear about the new state.
	/// </summary>
	private void StateChanged( State previousState, State currentState )
	{
		if( currentState == State.Crashed )
		{
			Explode( _crashedInWater );
		}

		if( EventStateChanged != null )
		{
			EventStateChanged( this, previousState, currentState );
		}

		if( _powerUp != null )
		{
			_powerUp.OnAirplaneStateChange( previousState, currentState );
		}
	}

	public State GetCurrentState()
	{
		return _currentState;
	}

	public int GetMaxGforce()
	{
		return _maxGforce;
	}

	public void ResetMaxGForce()
	{
		_maxGforce = 0;
	}

	/// <summary>
	/// Presses each engine's start input and plays every AudioSource on the engine objects.
	/// </summary>
	public void StartEngines()
	{
		EnginesEnabled = true;
		foreach( var engine in _engines )
		{
			engine.EngineStartController.SetManualInputButtonPressed( true );
			var sounds = engine.GetComponents<AudioSource>();
			foreach( var sound in sounds )
			{
				sound.Play();
			}
		}
	}

	/// <summary>
	/// Releases the start input and stops each engine and its audio. Explode calls this, so
	/// EnginesEnabled is false after a crash.
	/// </summary>
	public void StopEngines()
	{
		EnginesEnabled = false;
		foreach( var engine in _engines )
		{
			engine.EngineStartController.SetManualInputButtonPressed( false );
			engine.Stop( true );
			var sounds = engine.GetComponents<AudioSource>();
			foreach (var sound in sounds)
			{
				sound.Stop();
			}
		}
	}

	/// <summary>
	/// The stored value also drives water drag in FixedUpdate; the value is passed on as -1..1
	/// input.
	/// </summary>
	public void SetThrottle( float value )
	{
		_currentThrotleValue = value;

		foreach( var engine in _engines )
		{
			engine.ThrottleController.SetManualInputMinusOneToOne( value );
		}
	}

	/// <summary>
	/// Sets BrakesEnabled in both modes; the wheel brake controllers are pressed only when the air
	/// brake is off.
	/// </summary>
	public void ActivateWheelsBrake()
	{
		BrakesEnabled = true;

		if( _airBrake == false )
		{
			foreach( var brake in _brakeWheels )
			{
				brake.Controller.SetManualInputButtonPressed( true );
			}
		}
	}

	/// <summary>
	/// Both forces scale with mass, so they act as fixed decelerations. On water with throttle
	/// under 0.1 and moving forward, the plane slows at 10*(1-throttle) m/s², e.g. 9.5 at throttle
	/// 0.05. The air brake slows it at 10 m/s² in any state except Flying.
	/// </summary>
	public void FixedUpdate()
	{
		if( ( _isWater && _inWater ) && _currentThrotleValue < 0.1f && Vector3.Dot( transform.forward, _rigidbody.velocity ) > 0.1f )
		{
			_rigidbody.AddForce( transform.forward * -_rigidbody.mass  * 10f * (1 - _currentThrotleValue ), ForceMode.Force );
		}

		if( BrakesEnabled &&
			_airBrake &&
			_currentState != State.Flying &&
			Vector3.Dot( transform.forward, _rigidbody.velocity ) > 0.1f )
		{
			_rigidbody.AddForce( transform.forward * -_rigidbody.mass * 10f, ForceMode.Force );
		}
	}

	public void ReleaseWheelsBrake()
	{
		BrakesEnabled = false;
		if( _airBrake == false )
		{
			foreach( var brake in _brakeWheels )
			{
				brake.Controller.SetManualInputButtonPressed( false );
			}
		}
	}

	public void Steer( float value )
	{
		if( SteerEnabled )
		{
			foreach( var nosewheel in _steerableWheels )
			{
				nosewheel.Controller.SetManualInputMinusOneToOne( value );
			}
		}
	}

	/// <summary>
	/// Sends one press to the gear controller, which CheckTogleInput releases on the next frame;
	/// for amphibious planes, gear down means land mode.
	/// </summary>
	public void OpenLandingGear()
	{
		if( LandingGearEnabled == false )
		{
			LandingGearEnabled = true;

			_landingGear.LandingGearController.SetManualInputButtonPressed( true );

			if( _isAmphibius )
			{
				_isWater = false;
				SwitchAmphibiusMode();
			}
		}
	}

	/// <summary>
	/// Sends the same press as OpenLandingGear; raising the gear on an amphibious plane switches it
	/// to water mode.
	/// </summary>
	public void CloseLandingGear()
	{
		if( LandingGearEnabled )
		{
			LandingGearEnabled = false;

			_landingGear.LandingGearController.SetManualInputButtonPressed( true );

			if( _isAmphibius )
			{
				_isWater = true;
				SwitchAmphibiusMode();
			}
		}

	}

	/// <summary>
	/// Swaps the land and water object sets, keeping the root body's linear and angular velocity as
	/// they were before the swap.
	/// </summary>
	void SwitchAmphibiusMode()
	{
		if( _isAmphibius ) {
			Vector3 savedVelocity = _rootRigidbody.velocity;
			Vector3 savedAngularVelocity = _rootRigidbody.angularVelocity;
			foreach( var landObject in _objectsIsLand )
			{
				landObject.SetActive( _isWater == false );
			}

			foreach( var waterObject in _objectsIsWater )
			{
				waterObject.SetActive( _isWater );
			}

			_rootRigidbody.velocity        = savedVelocity;
			_rootRigidbody.angularVelocity = savedAngularVelocity;
		}
	}

	/// <summary>
	/// Releases a pressed gear button, so each press from OpenLandingGear or CloseLandingGear lasts
	/// until the next Update.
	/// </summary>
	private void CheckTogleInput()
	{
		if ( _landingGear.LandingGearController.GetButton() )
		{
			_landingGear.LandingGearController.SetManualInputButtonPressed( false );
		}
	}

	public void SetAerofoils( float aileron, float elevator, float rudder )
	{
		if( AileronEnabled )
		{
			foreach( var controlSurface in _aileronsControlSurface )
			{
				controlSurface.Controller.SetManualInputMinusOneToOne( aileron );
			}
		}

		if( ElevatorEnabled )
		{
			foreach( var controlSurface in _elevatorsControlSurface )
			{
				controlSurface.Controller.SetManualInputMinusOneToOne( elevator );
			}
		}

		if( RudderEnabled )
		{
			foreach( var controlSurface in _ruddersControlSurface )
			{
				controlSurface.Controller.SetManualInputMinusOneToOne( rudder );
			}
		}
	}

	/// <summary>
	/// Casts from one unit above the pivot so geometry right at the pivot is still hit, then
	/// subtracts that unit. The result is clamped at zero, and is zero when nothing lies below.
	/// </summary>
	float CalculateRelativeAltitude()
	{
		RaycastHit hit;
		if( Physics.Raycast( transform.position + Vector3.up, -Vector3.up, out hit, Mathf.Infinity, AltitudeCollisionMask) )
		{
			return Mathf.Clamp( hit.distance - 1, 0.0f, float.MaxValue );
		}

		return 0;
	}

	public float GetRelativeAltitude()
	{
		return _relativeAltitude;
	}

	/// <summary>
	/// Saves the velocities for ResumeMovement, makes the body kinematic and disables the engines.
	/// </summary>
	void StopMovement()
	{
		savedVelocity                 = _rigidbody.velocity;
		savedAngularVelocity          = _rigidbody.angularVelocity;
		_rigidbody.isKinematic = true;
		foreach( var engine in _engines)
		{
			engine.enabled = false;
		}
	}

	void ResumeMovement()
	{
		_rigidbody.isKinematic        = false;
		_rigidbody.velocity        = savedVelocity;
		_rigidbody.angularVelocity = savedAngularVelocity;
		foreach( var engine in _engines)
		{
			engine.enabled = true;
		}
	}


	[ContextMenu( "Print Snapshot" )]
	public void PrintSnapshot()
	{
	}

	/// <summary>
	/// Captures pitch and yaw but drops roll, and records the raw altitude rather than the smoothed
	/// one.
	/// </summary>
	public AirplaneSnapshot Snapshot()
	{
		return new Airplane.AirplaneSnapshot( this.transform.position, new Vector3( this.transform.rotation.eulerAngles.x, this.transform.rotation.eulerAngles.y, 0 ), this._rigidbody.velocity, this._rigidbody.angularVelocity, _currentState, CalculateRelativeAltitude() );
	}

	/// <summary>
	/// Faces the plane along the snapshot's horizontal velocity, restarts the engines and adds the
	/// full speed along that horizontal direction, so vertical motion becomes forward speed.
	/// Angular velocity and peak g are cleared, the exploders are restored and hidden, effects
	/// reset, and Unpause runs half a second later.
	/// </summary>
	public void RestoreSnapshot( AirplaneSnapshot snapshot )
	{
		_currentState                  = snapshot.State;
		_rigidbody.isKinematic = true;
		transform.position             = snapshot.Position;
		transform.forward              = new Vector3( snapshot.Velocity.x, 0, snapshot.Velocity.z );
		_rigidbody.isKinematic = false;

		StartEngines();
		foreach(Engine e in _engines){
			e.enabled = true;
		}
		float speed  = snapshot.Velocity.magnitude;
		Vector3 direction = new Vector3( snapshot.Velocity.x, 0, snapshot.Velocity.z ).normalized;
		_rigidbody.AddForce( direction * speed, ForceMode.VelocityChange );

		_rigidbody.angularVelocity = Vector3.zero;
		ResetMaxGForce();
		Invoke( "Unpause", 0.5f );

		_waterEffect.gameObject.SetActive( false );

		if( _visual != null && _groundExploder != null && _waterExploder != null )
		{
			_visual.SetActive( true );

			_waterExploder.RestoreBodies();
			_groundExploder.RestoreBodies();
			_waterExploder.gameObject.SetActive( false );
			_groundExploder.gameObject.SetActive( false );
		}

		ResetEffects();
	}


	/// <summary>
	/// Also clears the water-crash flag, so the next crash picks its explosion afresh.
	/// </summary>
	private void Unpause()
	{
		_crashedInWater  = false;
		_paused          = false;
	}

	/// <summary>
	/// Repeated calls do nothing; the first one hides the speed effect and freezes physics.
	/// </summary>
	public void Pause()
	{
		if (	_paused == false )
		{
			_paused = true;
			if( _speedEffect != null ) _speedEffect.gameObject.SetActive( false );
			StopMovement();
			if( _powerUp != null )
			{
				_powerUp.OnPause();
			}
		}
	}

	/// <summary>
	/// Refused after a crash, so a crashed plane stays frozen until it is restored.
	/// </summary>
	public void Resume()
	{
		if( _paused == true && _currentState != State.Crashed )
		{
			_paused = false;
			ResumeMovement();
			if( _powerUp != null )
			{
				_powerUp.OnResume();
			}
		}
	}

	/// <summary>
	/// Walks this object and all its descendants breadth-first, collecting colliders, then measures
	/// their world-space bounds along world X, so the result depends on current orientation. With
	/// no colliders the result is negative infinity.
	/// </summary>
	public float GetWingSpan()
	{
		float maxX = float.NegativeInfinity;
		float minX = float.PositiveInfinity;
		var colliders = new List<Collider>();

		var queue = new Queue<Transform>();
		queue.Enqueue( transform );

		while( queue.Count != 0 )
		{
			var tr = queue.Dequeue();
			var collider = tr.GetComponent<Collider>();
			if( collider )
			{
				colliders.Add( collider );
			}

			foreach( Transform child in tr.transform )
			{
				queue.Enqueue( child );
			}
		}

		for( int i = 0; i < colliders.Count; i++ )
		{
			maxX = Mathf.Max( colliders[i].bounds.max.x, maxX );
			minX = Mathf.Min( colliders[i].bounds.min.x, minX );
		}

		return maxX - minX;
	}


	/// <summary>
	/// Makes the body kinematic, places the plane at start facing end, and sets Cutscene directly
	/// without StateChanged; Update then interpolates over time seconds.
	/// </summary>
	public void StartCutseneState( Transform start, Transform end, float time )
	{
		_rigidbody.isKinematic           = true;
		_startCutscenePosition                  = start;
		transform.position             = start.position;
		_endCutscenePosition                    = end;
		transform.forward              = (end.position - start.position ).normalized;
		_cutseneTimerTotal = _cutseneTimer = time;
		_currentState                  = State.Cutscene;
		_waterEffect.gameObject.SetActive( false );
	}


	/// <summary>
	/// Same walk as GetWingSpan, measured along world Z.
	/// </summary>
	public float GetLength()
	{
		float maxZ = float.NegativeInfinity;
		float minZ = float.PositiveInfinity;
		var colliders = new List<Collider>();

		var queue = new Queue<Transform>();
		queue.Enqueue( transform );

		while( queue.Count != 0 )
		{
			var tr = queue.Dequeue();
			var collider = tr.GetComponent<Collider>();
			if ( collider )
			{
				colliders.Add( collider );
			}

			foreach ( Transform child in tr.transform )
			{
				queue.Enqueue( child );
			}
		}

		for ( int i = 0; i < colliders.Count; i++ )
		{
			maxZ = Mathf.Max( colliders[i].bounds.max.z, maxZ );
			minZ = Mathf.Min( colliders[i].bounds.min.z, minZ );
		}

		return maxZ - minZ;
	}

	/// <summary>
	/// Passes the current state to the power-up's toggle; does nothing without a power-up.
	/// </summary>
	public void TogglePowerUp()
	{
		if( _powerUp == null )
		{
			return;
		}

		_powerUp.Toggle( _currentState );
	}


	/// <summary>
	/// Serializable copy of pose, motion, state and altitude, built by Snapshot. RestoreSnapshot
	/// reads only its position, velocity and state.
	/// </summary>
	[System.Serializable]
	public class AirplaneSnapshot
	{
		#region SerializeFields

		[SerializeField] private Vector3   _position;
		[SerializeField] private Vector3   _direction;
		[SerializeField] private Vector3   _velocity;
		[SerializeField] private Vector3   _angularVelocity;
		[SerializeField] private State     _state;
		[SerializeField] private float     _relativeAltitude;

		#endregion

		#region Properties

		public Vector3 Position
		{
			get {return _position;}
		}

		public Vector3 Direction
		{
			get { return _direction; }
		}

		public Vector3 Velocity
		{
			get { return _velocity; }
		}

		public Vector3 AngularVelocity
		{
			get { return _angularVelocity; }
		}

		public State State
		{
			get { return _state; }
		}

		public float   RelativeAltitude
		{
			get { return _relativeAltitude; }
		}

		#endregion

		public AirplaneSnapshot( Vector3 position, Vector3 direction, Vector3 velocity, Vector3 angularVelocity, State state, float relativeAltitude )
		{
			_position        = position;
			_direction         = direction;
			_velocity        = velocity;
			_angularVelocity = angularVelocity;
			_state           = state;
			_relativeAltitude = relativeAltitude;
		}

		public void Print()
		{
			UnityEngine.Debug.Log( "Position: " + _position );
			UnityEngine.Debug.Log("Direction: " + _direction);
			UnityEngine.Debug.Log("Velocity: " + _velocity);
			UnityEngine.Debug.Log("AngularVelocity: " + _angularVelocity);
			UnityEngine.Debug.Log("State: " + _state);
			UnityEngine.Debug.Log("RelativeAltitude: " + _relativeAltitude);
		}
	}
	/// <summary>
	/// Camera of the aircraft camera object; Update moves its near clip plane with altitude.
	/// </summary>
	private Camera _camera;
	/// <summary>
	/// Rigidbody on this object, used for g-force, drag, snapshots, pause and cutscenes.
	/// </summary>
	private Rigidbody _rigidbody;
}
