/*
 * Matrix product node for two-dimensional tensors. DoMatMul multiplies an m×n tensor by an n×p
 * tensor into an m×p tensor, and Backward reuses it with transposes.
 */
using System;

namespace Tools.Neural
{
    public class MatMul : BinaryOp
    {
        static Tensor<float> DoMatMul(Tensor<float> x, Tensor<float> y)
        {
            // The inner sizes must match, or an ArgumentException is thrown.
            if (x.shape[1] != y.shape[0])
            {
                throw new ArgumentException("Invalid tensor sizes for matrix multiplication");
            }

            var result = Tensor<float>.Empty(new int[] { x.shape[0], y.shape[1] });

            for (var i = 0; i < x.shape[0]; i++)
            {
                for (var j = 0; j < y.shape[1]; j++)
                {
                    float val = 0;

                    // For a 2×3 times 3×4 product, each of the 8 results is a sum of 3 products.
                    for (var k = 0; k < y.shape[0]; k++)
                    {
                        val += x.GetElement(i, k) * y.GetElement(k, j);
                    }

                    result.SetElement(val, i, j);
                }
            }

            return result;
        }

        public override void Forward(Tensor<float> x, Tensor<float> y, out Tensor<float> z)
        {
            z = DoMatMul(x, y);
        }


        public override void Backward(Tensor<float> z, Tensor<float> dz, Tensor<float> x, Tensor<float> y, out Tensor<float> dx, out Tensor<float> dy)
        {
            // dx is dz times y transposed, and dy is x transposed times dz. With x 2×3, y 3×4 and
            // dz 2×4, these come out 2×3 and 3×4, matching the shapes of x and y.
            dx = DoMatMul(dz, y.Transpose(0, 1));
            dy = DoMatMul(x.Transpose(0, 1), dz);
        }

        public MatMul(Variable x, Variable y) : base(x, y)
        {
        }
    }
}
