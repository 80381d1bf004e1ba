/*
 * Element-wise sum of two tensors; each input receives the incoming gradient unchanged.
 */
namespace Tools.Neural
{
    public class Add : BinaryOp
    {
        public Add(Variable x, Variable y) : base(x, y)
        {

        }

        public override void Forward(Tensor<float> x, Tensor<float> y, out Tensor<float> z)
        {
            z = x.Clone();

            for (var i = 0; i < z.data.Length; i++)
            {
                z.data[i] += y.data[i];
            }
        }

        public override void Backward(Tensor<float> z, Tensor<float> dz, Tensor<float> x, Tensor<float> y, out Tensor<float> dx, out Tensor<float> dy)
        {
            // The derivative of x + y is 1 for each input, so dz passes through as is, and dx and
            // dy are the same tensor object.
            dx = dz;
            dy = dz;
        }
    }
}
