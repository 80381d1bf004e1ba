/*
 * Applies e^x element by element, with Backward reusing the forward output for the gradient.
 */
using UnityEngine;

namespace Tools.Neural
{
    public class Exp : UnaryOp
    {
        public Exp(Variable x) : base(x)
        {
        }

        public override void Forward(Tensor<float> x, out Tensor<float> y)
        {
            y = Tensor<float>.ShapeOf(x);
            for (int i = 0; i < y.data.Length; i++)
                y.data[i] = Mathf.Exp(x.data[i]);
        }

        public override void Backward(Tensor<float> y, Tensor<float> dy,
            Tensor<float> x, out Tensor<float> dx)
        {
            // The derivative of e^x is e^x, so each dy is scaled by y: at x = 0, y = 1 and dx
            // equals dy.
            dx = dy.Clone();
            for (int i = 0; i < dx.data.Length; i++)
                dx.data[i] *= y.data[i];
        }
    }
}
