/*
 * Elementwise negation node: forward writes -x into a new zeroed tensor of x's shape, and since
 * the derivative is -1 everywhere, backward returns -dy.
 */
using UnityEngine;

namespace Tools.Neural
{
    public class Neg : UnaryOp
    {
        public Neg(Variable x) : base(x)
        {
        }

        public override void Forward(Tensor<float> x, out Tensor<float> y)
        {
            y = Tensor<float>.ShapeOf(x);
            for (int i = 0; i < y.data.Length; i++)
            {
                y.data[i] = -x.data[i];
            }
        }

        public override void Backward(Tensor<float> y, Tensor<float> dy, Tensor<float> x, out Tensor<float> dx)
        {
            dx = Tensor<float>.ShapeOf(dy);
            for (int i = 0; i < dx.data.Length; i++)
            {
                dx.data[i] = -dy.data[i];
            }
        }
    }
}
