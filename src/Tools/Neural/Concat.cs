/*
 * Joins two tensors along axis dim: Forward copies x and then y, shifted by x's extent on that
 * axis, into a new tensor, and Backward splits the gradient at that same boundary. One index array
 * addresses x, y and z alike, so their other axes must have equal sizes.
 */
namespace Tools.Neural
{
    public class Concat : BinaryOp
    {
        private int dim;

        public Concat(Variable x, Variable y, int dim) : base(x, y)
        {
            this.dim = dim;
        }

        public override void Forward(Tensor<float> x, Tensor<float> y, out Tensor<float> z)
        {
            // Allocate new data storage for this operation.
            int[] zShape = (int[]) x.shape.Clone();
            // Only the joined axis grows: x [2,3] and y [2,4] with dim 1 give z [2,7].
            zShape[dim] += y.shape[dim];
            z = Tensor<float>.Empty(zShape);

            int[] indices = new int[zShape.Length];
            do
            {
                for (int i = 0; i < x.shape[dim]; i++)
                {
                    indices[dim] = i;
                    z.SetElement(x.GetElement(indices), indices);
                }

                for (int i = 0; i < y.shape[dim]; i++)
                {
                    indices[dim] = i;
                    float data = y.GetElement(indices);
                    // In that example y's column j lands in z's column 3+j; the next pass resets
                    // indices[dim], so the shift never builds up.
                    indices[dim] += x.shape[dim];
                    z.SetElement(data, indices);
                }
            } while (TensorUtils.StepIndicesSkip(indices, zShape, dim));
        }

        // Propagate and split gradients.
        public override void Backward(Tensor<float> z, Tensor<float> dz,
            Tensor<float> x, Tensor<float> y, out Tensor<float> dx, out Tensor<float> dy)
        {
            dx = Tensor<float>.ShapeOf(x);
            dy = Tensor<float>.ShapeOf(y);

            int[] indices = new int[z.shape.Length];
            do
            {
                for (int i = 0; i < x.shape[dim]; i++)
                {
                    indices[dim] = i;
                    dx.SetElement(dz.GetElement(indices), indices);
                }

                for (int i = x.shape[dim]; i < z.shape[dim]; i++)
                {
                    indices[dim] = i;
                    float data = dz.GetElement(indices);
                    // Undoes the Forward shift, so z's column 3+j maps back to y's column j.
                    indices[dim] -= x.shape[dim];
                    dy.SetElement(data, indices);
                }
            } while (TensorUtils.StepIndicesSkip(indices, z.shape, dim));
        }
    }
}
