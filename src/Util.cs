/*
 * Adds up a list of floats; a null or empty list gives 0.
 */
using System.Collections.Generic;

public static class Util
{
    public static float SumList(List<float> list)
    {
        float sum = 0f;
        if (list != null)
        {
            foreach (float f in list)
                sum += f;
        }
        return sum;
    }
}
