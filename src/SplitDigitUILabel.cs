/*
 * Shows an integer across several labels, one decimal digit per label, with the least significant
 * digit in _digits[0] and any remaining labels set to 0.
 */
using System.Collections.Generic;
using UnityEngine;


public class SplitDigitUILabel : MonoBehaviour
{
    private static readonly string[] DigitTable = { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9" };

    [SerializeField]
    List<UILabel> _digits;
    int _value;
    public int Value
    {
        get
        {
            return _value;
        }
        set
        {
            _value = value;
            int index = 0;
            int digit;
            // Example: 305 with four labels gives 5, 0, 3, 0. Zero or a negative value skips this
            // loop, so every label shows 0.
            while(value > 0)
            {
                digit = value % 10;
                value = value / 10;
                Set(index++, digit);
            }
            while(index < _digits.Count)
            {
                Set(index++, 0);
            }
            
        }
    }

    public void Set(int index, int digit)
    {
        // digit must lie in 0–9, because it indexes DigitTable directly.
        _digits[index].text = DigitTable[digit];
    }

}
