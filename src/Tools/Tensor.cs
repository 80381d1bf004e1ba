/*
 * Generic n-dimensional array stored as one flat data array plus a shape, with the first dimension
 * varying fastest. The constructor stores the arrays it is given by reference, so tensors made by
 * ShapeOf, Clone or Reshape can share a shape or data array with another tensor.
 */
using UnityEngine;

namespace Tools
{
    namespace Neural
    {
        public class Tensor<T>
        {
            public T[] data;
            public int[] shape;

            public Tensor(T[] data, int[] shape)
            {
                this.data = data;
                this.shape = shape;
            }

            public static Tensor<T> ShapeOf(Tensor<T> other)
            {
                // The new data array starts filled with default(T), which gradient buffers use as
                // their zero start.
                return new Tensor<T>(new T[other.data.Length], other.shape);
            }

            public static Tensor<T> Empty(int[] shape)
            {
                // Size is the product of all dimensions, e.g. [3, 4] gives 12; shape must hold at
                // least one entry.
                int size = shape[0];
                for (int i = 1; i < shape.Length; i++)
                {
                    size *= shape[i];
                }
                return new Tensor<T>(new T[size], shape);
            }
            
            int GetDataIndex(int[] indices)
            {
                // Stride starts at 1 for dimension 0, so for shape [2, 3] the index (1, 2) maps to
                // 1 + 2*2 = 5; this matches the order StepIndices advances in.
                int flatIdx = 0;
                int stride = 1;
                for (int i = 0; i < shape.Length; i++)
                {
                    flatIdx += indices[i] * stride;
                    stride *= shape[i];
                }
                return flatIdx;
            }

            public T GetElement(params int[] indices)
            {
                int flatIdx = GetDataIndex(indices);
                return data[flatIdx];
            }

            public void SetElement(T value, params int[] indices)
            {
                int flatIdx = GetDataIndex(indices);
                data[flatIdx] = value;
            }

            public Tensor<T> Clone()
            {
                return new Tensor<T>((T[])data.Clone(), shape);
            }

            public Tensor<T> Transpose(int d0, int d1)
            {
                int[] newShape = (int[])shape.Clone();
                newShape[d0] = shape[d1];
                newShape[d1] = shape[d0];

                Tensor<T> t = new Tensor<T>(new T[data.Length], newShape);
                int[] indices = new int[shape.Length];
                do
                {
                    T val = GetElement(indices);
                    // Indices are swapped to write the transposed position, then swapped back so
                    // StepIndices continues from the source coordinates.
                    int temp = indices[d0];
                    indices[d0] = indices[d1];
                    indices[d1] = temp;
                    t.SetElement(val, indices);
                    temp = indices[d0];
                    indices[d0] = indices[d1];
                    indices[d1] = temp;
                }
                while (TensorUtils.StepIndices(indices, shape));
                return t;
            }

            public Tensor<T> Fill(T value)
            {
                for (int i = 0; i < data.Length; i++)
                {
                    data[i] = value;
                }
                return this;
            }
        }
    }
}
