using UnityEngine;

namespace Tools
{
    namespace Neural
    {
        public abstract class Variable
        {
            public Tensor<float> gradient;
            protected Tensor<float> value;
            protected int gradientSources = 0;

            // actually forward-runs whatever operation produced this value
            // triggered from GetValue when value turns out to be unassigned
            protected abstract Tensor<float> Evaluate();
            
            // backpropagates gradient through this operation to inputs
            // triggered from SupplyGradient when all gradient sources have supplied their gradients (i.e. gradientSources is 0)
            protected abstract void Backpropagate();

            // returns whether or not any parameters affect this variable
            public abstract bool NeedsGradient();

            /// <summary>
            /// The value is computed once and cached, and the gradient starts zeroed with the same
            /// shape, so GetValue must run before SupplyGradient or ClearGradient.
            /// </summary>
            public Tensor<float> GetValue()
            {
                if (value == null)
                {
                    value = Evaluate();
                }
                if (gradient == null)
                {
                    gradient = Tensor<float>.ShapeOf(value);
                }
                return value;
            }
            public virtual void RegisterGradientSource()
            {
                gradientSources++;
            }
            /// <summary>
            /// Accumulates and backpropagates once the last registered source supplies; without
            /// registration the count reaches -1 and backpropagation never runs.
            /// </summary>
            public void SupplyGradient(Tensor<float> extGradient)
            { 
                for (int i = 0; i < extGradient.data.Length; i++)
                {
                    gradient.data[i] += extGradient.data[i];
                }
                gradientSources--;
                if (gradientSources == 0)
                {
                    Backpropagate();
                }
            }
        }
    }
}
