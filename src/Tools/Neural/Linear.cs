using System.Collections.Generic;

namespace Tools.Neural
{
    /// <summary>Fully connected linear layer module of Neural Architecture.</summary>
    public class Linear : Module
    {
        private Parameter matrix;
        private Parameter bias;
        private int inputDims, outputDims;

        public Linear(int inputDims, int outputDims)
        {
            // The weight matrix is created with the shape inputDims by outputDims, as passed to
            // the initializer.
            matrix = new Parameter(TensorUtils.XavierTwiceNormal(inputDims, outputDims));
            // The bias is a vector of outputDims elements.
            bias = new Parameter(Tensor<float>.Empty(new [] { outputDims }));
            this.inputDims = inputDims;
            this.outputDims = outputDims;
        }

        public override void RegisterParameters(List<Parameter> parameters)
        {
            parameters.Add(matrix);
            parameters.Add(bias);
        }

        /// <summary>
        /// The input must hold exactly inputDims elements for the reshape to a column to succeed.
        /// </summary>
        public Variable Run(Variable input)
        {
            // Extend input to be a single column to use in adds.
            return new Add(
                new Reshape( // Y = Mx+b, so output needs to be single column to fit b.
                    new MatMul(matrix, new Reshape(input, new [] { inputDims, 1 })), // Wx
                    new [] { outputDims }),
                bias); // b
        }
    }
}
