/*
 * Graph node that cuts a block of shape sliceShape, starting at sliceOffset, out of x. Both passes
 * walk slice coordinates with StepIndices and shift them by the offset to reach x's coordinates;
 * backward scatters dy into a zero tensor shaped like x.
 */
using UnityEngine;

namespace Tools
{
    namespace Neural
    {
        public class Slice : UnaryOp
        {
            int[] sliceOffset;
            int[] sliceShape;

            public Slice(Variable x, int[] sliceOffset, int[] sliceShape) : base(x)
            {
                this.sliceOffset = sliceOffset;
                this.sliceShape = sliceShape;
            }

            public override void Forward(Tensor<float> x, out Tensor<float> y)
            {
                y = Tensor<float>.Empty(sliceShape);
                int[] idx = new int[sliceShape.Length];
                do
                {
                    for (int i = 0; i < idx.Length; i++)
                    {
                        // The offset is added only to read from x and then removed, e.g. offset
                        // [2, 0] maps slice index [0, 1] to x index [2, 1], so StepIndices keeps
                        // counting within sliceShape.
                        idx[i] += sliceOffset[i];
                    }
                    float val = x.GetElement(idx);
                    for (int i = 0; i < idx.Length; i++)
                    {
                        idx[i] -= sliceOffset[i];
                    }
                    y.SetElement(val, idx);
                }
                while (TensorUtils.StepIndices(idx, sliceShape));
            }

            public override void Backward(Tensor<float> y, Tensor<float> dy, Tensor<float> x, out Tensor<float> dx)
            {
                // Elements of x outside the slice get zero gradient, since ShapeOf allocates a
                // fresh zeroed array.
                dx = Tensor<float>.ShapeOf(x);
                int[] idx = new int[sliceShape.Length];
                do
                {
                    float val = dy.GetElement(idx);
                    for (int i = 0; i < idx.Length; i++)
                    {
                        idx[i] += sliceOffset[i];
                    }
                    dx.SetElement(val, idx);
                    for (int i = 0; i < idx.Length; i++)
                    {
                        idx[i] -= sliceOffset[i];
                    }
                }
                while (TensorUtils.StepIndices(idx, sliceShape));
            }
        }
    }
}
