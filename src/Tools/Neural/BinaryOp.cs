/*
 * Base for graph nodes that combine two inputs. Evaluate reads both input values, keeps them and
 * calls Forward. Backpropagate hands the node's value and gradient, plus those saved inputs, to
 * Backward and supplies the results to the inputs.
 */
namespace Tools.Neural
{
    public abstract class BinaryOp : Variable
    {
        Variable xVar;
        Variable yVar;
        Tensor<float> savedX;
        Tensor<float> savedY;

        public abstract void Forward(Tensor<float> x, Tensor<float> y, out Tensor<float> z);
        public abstract void Backward(Tensor<float> z, Tensor<float> dz, Tensor<float> x, Tensor<float> y, out Tensor<float> dx, out Tensor<float> dy);

        public BinaryOp(Variable x, Variable y)
        {
            this.xVar = x;
            this.yVar = y;
        }

        public override bool NeedsGradient() => xVar.NeedsGradient() || yVar.NeedsGradient();

        /// <summary>
        /// The saved inputs are what Backward receives later, so Evaluate must run before
        /// backpropagation.
        /// </summary>
        protected override Tensor<float> Evaluate()
        {
            savedX = xVar.GetValue();
            savedY = yVar.GetValue();
            Forward(savedX, savedY, out Tensor<float> value);
            return value;
        }

        public override void RegisterGradientSource()
        {
            // The inputs are registered only while gradientSources is zero; after that the base
            // handles this node.
            if (gradientSources == 0)
            {
                xVar.RegisterGradientSource();
                yVar.RegisterGradientSource();
            }

            base.RegisterGradientSource();
        }

        protected override void Backpropagate()
        {
            // Skipped when neither input needs a gradient; otherwise both inputs are supplied.
            if (xVar.NeedsGradient() || yVar.NeedsGradient())
            {
                Backward(value, gradient, savedX, savedY, out Tensor<float> dx, out Tensor<float> dy);
                xVar.SupplyGradient(dx);
                yVar.SupplyGradient(dy);
            }
        }
    }
}
