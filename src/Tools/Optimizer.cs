/*
 * Base for optimizers holding a shared array of Parameter objects. Subclasses implement Update to
 * change parameter values from their gradients, ClearGradient zeroes those gradients, and
 * ReportGradientInfo logs the mean absolute gradient over every element.
 */
using UnityEngine;

namespace Tools
{
    namespace Neural
    {
        public abstract class Optimizer
        {
            protected Parameter[] parameters;

            public Optimizer(Parameter[] parameters)
            {
                this.parameters = parameters;
            }

            public abstract void Update();

            /// <summary>
            /// Variable.SupplyGradient adds into gradients with +=, so this must run between steps
            /// or old gradients carry over.
            /// </summary>
            public void ClearGradient()
            {
                for (int p = 0; p < parameters.Length; p++)
                {
                    parameters[p].gradient.Fill(0);
                }
            }
            public void ReportGradientInfo()
            {
                float sum = 0;
                int size = 0;
                for (int p = 0; p < parameters.Length; p++)
                {
                    for (int i = 0; i < parameters[p].gradient.data.Length; i++)
                    {
                        sum += Mathf.Abs(parameters[p].gradient.data[i]);
                    }
                    size += parameters[p].gradient.data.Length;
                }
                Debug.Log("Average parameter update magnitude: " + sum / size);
            }
        }
    }
}
