/*
 * A graph leaf holding a fixed tensor: evaluation returns it as given, and it asks for no
 * gradient, so backpropagation stops here.
 */
namespace Tools.Neural
{
    public class Constant : Variable
    {
        public Constant(Tensor<float> value)
        {
            this.value = value;
        }

        public override bool NeedsGradient()
        {
            return false;
        }

        protected override Tensor<float> Evaluate()
        {
            return value;
        }

        protected override void Backpropagate()
        {
            // Terminate recursion.
        }
    }
}
