/*
 * Softmax along one dimension dim of x. Each outer step fixes all other indices via
 * StepIndicesSkip and runs along dim: forward finds the max, stores exp(x - max) while summing,
 * then divides by the sum. Backward uses the saved output y to form the gradient along the same
 * lines.
 */
using UnityEngine;

namespace Tools
{
    namespace Neural
    {
        public class Softmax : UnaryOp
        {
            int dim;

            public Softmax(Variable x, int dim) : base(x)
            {
                this.dim = dim;
            }

            public override void Forward(Tensor<float> x, out Tensor<float> y)
            {
                y = Tensor<float>.ShapeOf(x);
                int[] idx = new int[x.shape.Length];
                do
                {
                    // idx[dim] is left at shape[dim] after each inner loop and StepIndicesSkip
                    // never touches it, so it is reset here.
                    idx[dim] = 0;
                    float max = x.GetElement(idx);
                    idx[dim] = 1;
                    while (idx[dim] < x.shape[dim])
                    {
                        float testVal = x.GetElement(idx);
                        if (testVal > max)
                        {
                            max = testVal;
                        }
                        idx[dim]++;
                    }

                    float tot = 0;
                    idx[dim] = 0;
                    while (idx[dim] < x.shape[dim])
                    {
                        float val = x.GetElement(idx);
                        // Subtracting the max keeps each exponent at or below 0, so Mathf.Exp
                        // stays in (0, 1] and large inputs cannot overflow; the common factor
                        // cancels in the division.
                        float exp = Mathf.Exp(val - max);
                        tot += exp;
                        y.SetElement(exp, idx);
                        idx[dim]++;
                    }
                    idx[dim] = 0;
                    while (idx[dim] < x.shape[dim])
                    {
                        y.SetElement(y.GetElement(idx) / tot, idx);
                        idx[dim]++;
                    }
                }
                while (TensorUtils.StepIndicesSkip(idx, x.shape, dim));
            }

            public override void Backward(Tensor<float> y, Tensor<float> dy, Tensor<float> x, out Tensor<float> dx)
            {
                dx = Tensor<float>.ShapeOf(x);
                int[] idx = new int[x.shape.Length];
                do
                {
                    float tot = 0;
                    idx[dim] = 0;
                    while (idx[dim] < x.shape[dim])
                    {
                        // tot is the dot product of dy and y along dim; each dx element is y_i *
                        // (dy_i - tot), e.g. y [0.5, 0.5] and dy [1, 0] give tot 0.5 and dx [0.25,
                        // -0.25].
                        tot += dy.GetElement(idx) * y.GetElement(idx);
                        idx[dim]++;
                    }
                    idx[dim] = 0;
                    while (idx[dim] < x.shape[dim])
                    {
                        dx.SetElement(y.GetElement(idx) * (dy.GetElement(idx) - tot), idx);
                        idx[dim]++;
                    }
                }
                while (TensorUtils.StepIndicesSkip(idx, x.shape, dim));
            }
        }
    }
}
