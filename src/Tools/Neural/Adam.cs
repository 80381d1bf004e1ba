/*
 * Adam optimizer. Each Update call advances one step and adjusts every parameter element using
 * running averages of its gradient and its squared gradient, corrected for their bias toward the
 * starting values.
 */
namespace Tools.Neural
{
    public class Adam : Optimizer
    {
        float alpha;
        float beta1;
        float beta2;

        /// <summary>
        /// Counts Update calls; it is shared by all parameters and drives the bias correction.
        /// </summary>
        int step;

        /// <summary>
        /// exponential moving average of gradient values
        /// </summary>
        Tensor<float>[] ms;

        /// <summary>
        /// exponential moving average of squared gradient values
        /// </summary>
        Tensor<float>[] vs;

        const float epsilon = 1e-8f;

        public Adam(Parameter[] parameters, float alpha = 0.001f, float beta1 = 0.9f, float beta2 = 0.999f) : base(parameters)
        {
            this.alpha = alpha;
            this.beta1 = beta1;
            this.beta2 = beta2;

            step = 0;
            ms = new Tensor<float>[parameters.Length];
            vs = new Tensor<float>[parameters.Length];
            for(var i = 0; i < parameters.Length; i++)
            {
                // Each average tensor takes the shape of its parameter, so all of them can be
                // walked with the same flat index.
                int[] shape = parameters[i].GetValue().shape;
                ms[i] = Tensor<float>.Empty(shape);
                vs[i] = Tensor<float>.Empty(shape);
            }
        }

        public override void Update()
        {
            step = step + 1;
            for(var i = 0; i < parameters.Length; i++)
            {
                Tensor<float> grad = parameters[i].gradient;
                Tensor<float> par = parameters[i].GetValue();
                Tensor<float> m = ms[i];
                Tensor<float> v = vs[i];

                for(int ix = 0; ix < par.data.Length; ix++)
                {
                    m.data[ix] = m.data[ix] * beta1 + (1 - beta1) * grad.data[ix];
                    v.data[ix] = v.data[ix] * beta2 + (1 - beta2) * grad.data[ix] * grad.data[ix];

                    // epsilon keeps the divisor above zero when v is zero.
                    float denom = UnityEngine.Mathf.Sqrt(v.data[ix]) + epsilon;

                    // At step 1 with the default betas, fix1 is 0.1 and fix2 is 0.001. That scales
                    // m up tenfold and sqrt(v) about 31.6 times, so the first move is close to
                    // alpha times the sign of the gradient.
                    float fix1 = 1 - UnityEngine.Mathf.Pow(beta1, step);
                    float fix2 = 1 - UnityEngine.Mathf.Pow(beta2, step);
                    float lrt = alpha * UnityEngine.Mathf.Sqrt(fix2) / fix1;

                    par.data[ix] -= (lrt * m.data[ix]) / denom;
                }
            }
        }
    }
}
