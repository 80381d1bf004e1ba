/*
 * Attribute holding fixed min and max bounds on a field for inspector drawing code to read.
 */
using UnityEngine;

public class MinMaxSliderAttribute : PropertyAttribute
{
    public readonly float min, max;

    public MinMaxSliderAttribute(float min_, float max_)
    {
        min = min_;
        max = max_;
    }


}
