/*
 * Places a speed-band marker on a dial: it rotates this transform to the angle of the band's start
 * and fills the sprite to the band's width as a fraction of the speed range.
 */
using UnityEngine;

public class SpeedHelper : MonoBehaviour
{
    [SerializeField]
    UISprite _sprite;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    public void SetValues(AirplaneData airplane, bool isCruise, float maxValue, float minValue, float minAngleDegrees, float maxAngleDegrees)
    {
        float startValue, endValue;
        if(isCruise)
        {
            startValue = airplane.CruiseSpeedStart;
            endValue = airplane.CruiseSpeedEnd;
        }
        else
        {
            startValue = airplane.DangerSpeedStart;
            endValue = airplane.DangerSpeedEnd;
        }
        // Example: with range 0–200, angles 0–270 and a band from 100 to 150, t = 0.5 and the
        // angle is 135, so z = -135 and the fill is 0.75 - 0.5 = 0.25.
        float t = (startValue - minValue) / (maxValue - minValue);
        float angle = minAngleDegrees + (maxAngleDegrees - minAngleDegrees) * t;
        transform.localEulerAngles = new Vector3(0f, 0f, -angle);

        endValue = (endValue - minValue) / (maxValue - minValue);
        endValue -= t;
        _sprite.fillAmount = endValue;
    }

}
