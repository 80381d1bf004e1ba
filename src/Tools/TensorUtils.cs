/*
 * Helpers for the neural tools: odometer-style index stepping used by tensor loops, random normal
 * sampling and Xavier-style initialization, array printing, argmax and sampling over a probability
 * array, and a squared-error loss built against the current best action.
 */
using UnityEngine;

namespace Tools
{
    namespace Neural
    {
        public class TensorUtils
        {
            public TensorUtils() {}

            // steps through all (non-skipped) permutations of multi-dim values e.g. 0,1,2,3
            // meant to be used with a do-while statement
            public static bool StepIndicesSkip(int[] indices, int[] bounds, int skipDim)
            {
                // Works like StepIndices but leaves indices[skipDim] alone, so a caller can cover
                // every combination of the other dimensions while looping over skipDim itself.
                for (int i = 0; i < indices.Length; i++)
                {
                    if (i == skipDim)
                    {
                        continue;
                    }
                    indices[i]++;
                    if (indices[i] == bounds[i])
                    {
                        indices[i] = 0;
                    }
                    else
                    {
                        return true;
                    }
                }
                return false;
            }

            // steps through all permutations of multi-dim values e.g. 0,1,2,3
            // meant to be used with a do-while statement
            public static bool StepIndices(int[] indices, int[] bounds)
            {
                // Index 0 advances first and carries into the next on wrap, e.g. bounds [2, 2]
                // visit (0,0), (1,0), (0,1), (1,1), then return false with all indices back at 0.
                for (int i = 0; i < indices.Length; i++)
                {
                    indices[i]++;
                    if (indices[i] == bounds[i])
                    {
                        indices[i] = 0;
                    }
                    else
                    {
                        return true;
                    }
                }
                return false;
            }

            public static float GetRandomNormal()
            {
                float rand0 = GameManager.instance.RandomFloat();
                float rand1 = GameManager.instance.RandomFloat();
                // Box-Muller transform: sqrt(-2 ln u1) * cos(2 pi u2) gives a standard normal
                // sample, with Abs turning the negative ln u1 for u1 in (0, 1) into the positive
                // term.
                return Mathf.Sqrt(Mathf.Abs(2 * Mathf.Log(rand0))) * Mathf.Cos(2 * Mathf.PI * rand1);
            }

            public static Tensor<float> XavierTwiceNormal(int inputDims, int outputDims)
            {
                Tensor<float> t = Tensor<float>.Empty(new int[] { outputDims, inputDims });
                // Standard normal samples scaled by sqrt(4/(in+out)), e.g. 6 inputs and 2 outputs give
                // about 0.707.
                float alpha = Mathf.Sqrt(4.0f / (inputDims + outputDims));
                for (int i = 0; i < t.data.Length; i++)
                {
                    t.data[i] = GetRandomNormal() * alpha;
                }
                return t;
            }

            public static string FloatArrayToStr(float[] arr)
            {
                string log = "[";
                foreach(float v in arr)
                {
                    log += v + ", ";
                }
                // For an empty array log is just "[", so trimming is skipped and the result is
                // "[]"; otherwise the trailing comma and space are cut.
                if (log.Length >= 2)
                {
                    log = log.Substring(0, log.Length - 2);
                }
                log += "]";
                return log;
            }
            public static int Argmax(float[] xs)
            {
                float max = xs[0];
                int best = 0;
                for (int i = 1; i < xs.Length; i++)
                {
                    // Strict > keeps the first index on ties.
                    if (xs[i] > max)
                    {
                        max = xs[i];
                        best = i;
                    }
                }
                return best;
            }

            public static int SampleMultinomial(float[] ps)
            {
                float r = GameManager.instance.RandomFloat();
                float tot = 0;
                for (int i = 0; i < ps.Length; i++)
                {
                    tot += ps[i];
                    // Returns the first index where the running sum exceeds r, e.g. ps [0.2, 0.5,
                    // 0.3] with r 0.6 gives 1; if the total stays at or below r, the last index is
                    // returned.
                    if (tot > r)
                    {
                        return i;
                    }
                }
                return ps.Length - 1;
            }
            
            public static Variable Reinforce(Variable actionDist)
            {
                // Really nice and easy trick (square error with the winning action (maximized), zero everywhere else.)
                Tensor<float> a = actionDist.GetValue();
                // GetValue runs the forward pass here; the target is one-hot at the highest-valued
                // entry, so the loss is (actionDist - target) squared per element.
                int best = Argmax(a.data);
                Tensor<float> target = Tensor<float>.ShapeOf(a);
                target.data[best] = 1;
                Variable diff = new Sub(actionDist, new Constant(target));
                return new Mul(diff, diff);
            }
        }
    }
}
