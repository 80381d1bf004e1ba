/*
 * Plain stochastic gradient descent: Update subtracts alpha times each gradient element from the
 * matching parameter value in place.
 */
using UnityEngine;

namespace Tools
{
    namespace Neural
    {
        public class SGD : Optimizer
        {
            float alpha;

            public SGD(Parameter[] parameters, float alpha = 0.001f) : base(parameters)
            {
                this.alpha = alpha;
            }

            public override void Update()
            {
                for (int p = 0; p < parameters.Length; p++)
                {
                    Tensor<float> gradient = parameters[p].gradient;
                    Tensor<float> value = parameters[p].GetValue();
                    for (int i = 0; i < value.data.Length; i++)
                    {
                        // With alpha 0.001, a value of 0.5 and gradient 2 becomes 0.498.
                        value.data[i] -= alpha * gradient.data[i];
                    }
                }
            }
        }
    }
}
