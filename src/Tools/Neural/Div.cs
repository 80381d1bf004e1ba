/*
 * Element-wise division x / y together with its gradient.
 */
namespace Tools.Neural
{
    public class Div : BinaryOp
    {
        public Div(Variable x, Variable y) : base(x, y)
        {
        }

        public override void Forward(Tensor<float> x, Tensor<float> y, out Tensor<float> z)
        {
            z = x.Clone();
            for (var i = 0; i < z.data.Length; i++)
            {
                z.data[i] /= y.data[i];
            }
        }

        /// <summary>
        /// dx is dz / y and dy is dz times -x / y²; for x of 6, y of 2 and dz of 1, this gives 0.5
        /// and -1.5.
        /// </summary>
        public override void Backward(Tensor<float> z, Tensor<float> dz, Tensor<float> x, Tensor<float> y, out Tensor<float> dx, out Tensor<float> dy)
        {
            dx = dz.Clone();
            dy = dz.Clone();

            for (var i = 0; i < dz.data.Length; i++)
            {
                dx.data[i] /= y.data[i];
                dy.data[i] *= (-x.data[i]) / (y.data[i] * y.data[i]);
            }
        }
    }
}
