/*
 * Graph node that gives x a new shape without moving elements: forward wraps x's own data array in
 * newShape, and backward wraps dy's array in x's original shape.
 */
using UnityEngine;

namespace Tools
{
    namespace Neural
    {
        public class Reshape : UnaryOp
        {
            int[] newShape;

            public Reshape(Variable x, params int[] newShape) : base(x)
            {
                this.newShape = newShape;
            }

            public override void Forward(Tensor<float> x, out Tensor<float> y)
            {
                y = new Tensor<float>(x.data, newShape);
            }

            public override void Backward(Tensor<float> y, Tensor<float> dy, Tensor<float> x, out Tensor<float> dx)
            {
                dx = new Tensor<float>(dy.data, x.shape);
            }
        }
    }
}
