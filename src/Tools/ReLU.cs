/*
 * Rectified linear unit node: forward keeps each element of x and zeroes the negatives, and
 * backward passes dy through except where the input was negative.
 */
using UnityEngine;

namespace Tools
{
    namespace Neural
    {
        public class ReLU : UnaryOp
        {
            public ReLU(Variable x) : base(x)
            {
            }

            public override void Forward(Tensor<float> x, out Tensor<float> y)
            {
                y = x.Clone();
                for (int i = 0; i < y.data.Length; i++)
                {
                    if (x.data[i] < 0)
                    {
                        y.data[i] = 0;
                    }
                }
            }

            public override void Backward(Tensor<float> y, Tensor<float> dy, Tensor<float> x, out Tensor<float> dx)
            {
                dx = dy.Clone();
                for (int i = 0; i < dx.data.Length; i++)
                {
                    // The test uses the saved input x, not y, so an input of exactly 0 lets its
                    // gradient through.
                    if (x.data[i] < 0)
                    {
                        dx.data[i] = 0;
                    }
                }
            }
        }
    }
}
