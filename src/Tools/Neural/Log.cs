/*
 * Applies the natural logarithm element by element, with Backward using the input x for the
 * gradient.
 */
using UnityEngine;

namespace Tools.Neural
{
    public class Log : UnaryOp
    {
        public Log(Variable x) : base(x)
        {
        }

        public override void Forward(Tensor<float> x, out Tensor<float> y)
        {
            y = Tensor<float>.ShapeOf(x);
            for (int i = 0; i < y.data.Length; i++)
                y.data[i] = Mathf.Log(x.data[i]);
        }

        public override void Backward(Tensor<float> y, Tensor<float> dy,
            Tensor<float> x, out Tensor<float> dx)
        {
            // The derivative of ln x is 1/x, so each dy is divided by x: at x = 2, dx is dy / 2.
            dx = dy.Clone();
            for (int i = 0; i < dx.data.Length; i++)
                dx.data[i] /= x.data[i];
        }
    }
}
