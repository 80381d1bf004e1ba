/*
 * Residual block built from two Linear layers, computing linear2(input + ReLU(linear1(input)));
 * RegisterParameters appends linear1's parameters before linear2's.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Tools
{
    namespace Neural
    {
        public class ResLayer : Module
        {
            Linear linear1;
            Linear linear2;

            public ResLayer(int inputDims, int outputDims)
            {
                // linear1 keeps inputDims on both sides, so its ReLU output has the same shape as
                // input for the Add.
                linear1 = new Linear(inputDims, inputDims);
                linear2 = new Linear(inputDims, outputDims);
            }

            public override void RegisterParameters(List<Parameter> parameters)
            {
                linear1.RegisterParameters(parameters);
                linear2.RegisterParameters(parameters);
            }

            public Variable Run(Variable input)
            {
                return linear2.Run(new Add(input, new ReLU(linear1.Run(input))));
            }
        }
    }
}
