/*
 * Turns device tilt into control surface values. Calibrate records the current gravity direction
 * as neutral, and each CalulateAerofoils call measures roll and pitch against it and derives
 * rudder from the aircraft's bank. It then smooths all three values and steers the airplane with
 * the aileron; SetRudder is ignored.
 */
using UnityEngine;

public class SimulationAirplaneController : AirplaneController
{
    private float _aileron = 0;
    private float _rudder = 0;
    private float _elevator = 0;
    private float _rudderTilt;

    private Vector3 _neutralPositionY;
    private Vector3 _neutralPositionZ;

    public override void SetRudder(float value) { }

    public override void Calibrate()
    {
        // Two reference vectors come from one reading, turned 90 degrees about X for pitch and -90
        // degrees about Y for roll.
        _neutralPositionZ = _neutralPositionY = UnityEngine.Input.acceleration.normalized;
        VectorUtil.RotateX(ref _neutralPositionY, Mathf.PI / 2f);
        VectorUtil.RotateY(ref _neutralPositionZ, -Mathf.PI / 2f);
    }

    protected override void CalulateAerofoils(out float aileron, out float elevator, out float rudder)
    {
        Vector3 accel = UnityEngine.Input.acceleration.normalized;

        float roll = VectorUtil.Dot2d(accel.x, accel.z, _neutralPositionZ.x, _neutralPositionZ.z) * Airplane.Config.RollMultiplier;
        float pitch = VectorUtil.Dot2d(accel.y, accel.z, _neutralPositionY.y, _neutralPositionY.z) * Airplane.Config.PitchMultiplier;

        // Rudder follows the sine of the bank, so 30 degrees gives 0.5 times RudderFactor.
        float bank = Mathf.Sin(Airplane.Aircraft.GetBankDegrees() * Mathf.Deg2Rad);
        _rudderTilt = bank * Airplane.Config.RudderFactor;

        // Each call moves the stored value a fixed fraction of the way toward the new reading, so
        // the response depends on how often this runs.
        _aileron = Mathf.Lerp(_aileron, roll, Airplane.Config.AileronSmooth);
        _elevator = Mathf.Lerp(_elevator, pitch, Airplane.Config.ElevatorSmooth);
        _rudder = Mathf.Lerp(_rudder, _rudderTilt, Airplane.Config.RudderSmooth);

        aileron = _aileron;
        elevator = _elevator;
        rudder = _rudder;
        Airplane.Steer(aileron);
    }
}
