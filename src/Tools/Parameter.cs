using UnityEngine;

namespace Tools
{
    namespace Neural
    {
        /// <summary>
        /// Leaf node holding a trainable tensor; Evaluate returns that same tensor, so in-place
        /// optimizer updates are seen by later passes.
        /// </summary>
        public class Parameter : Variable
        {
            public Parameter(Tensor<float> value)
            {
                this.value = value;
            }

            public override bool NeedsGradient()
            {
                return true;
            }
            protected override Tensor<float> Evaluate()
            {
                return value;
            }

            protected override void Backpropagate()
            {
                // terminal node - stop backpropagation
                // we don't have to compute the derivative of the parameter itself
            }
        }
    }
}
