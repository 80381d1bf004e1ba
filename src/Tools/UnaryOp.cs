/*
 * Base for single-input graph nodes: subclasses supply Forward and Backward on tensors, while this
 * class evaluates the input, saves it for the backward pass, counts gradient sources and sends the
 * computed input gradient back to the input.
 */
using UnityEngine;

namespace Tools
{
    namespace Neural
    {
        public abstract class UnaryOp : Variable
        {
            Variable xVar;
            Tensor<float> savedX;

            public abstract void Forward(Tensor<float> x, out Tensor<float> y);
            public abstract void Backward(Tensor<float> y, Tensor<float> dy, Tensor<float> x, out Tensor<float> dx);

            public UnaryOp(Variable xVar)
            {
                this.xVar = xVar;
            }

            protected override Tensor<float> Evaluate()
            {
                savedX = xVar.GetValue();
                Forward(savedX, out Tensor<float> y);
                return y;
            }

            public override void RegisterGradientSource()
            {
                // Only a registration made while the count is 0 registers with the input, so the
                // input counts this node as one source however many consumers it has.
                if (gradientSources == 0)
                {
                    xVar.RegisterGradientSource();
                }
                base.RegisterGradientSource();
            }

            public override bool NeedsGradient()
            {
                return xVar.NeedsGradient();
            }

            protected override void Backpropagate()
            {
                // Backward receives this node's cached value, its accumulated gradient and the
                // saved input, so GetValue must have run first.
                if (xVar.NeedsGradient())
                {
                    Backward(value, gradient, savedX, out Tensor<float> dXTensor);
                    xVar.SupplyGradient(dXTensor);
                }
            }
        }
    }
}
