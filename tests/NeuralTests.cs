/*
 * Tests the game's neural library: training a small network with Adam, saving and reloading its
 * weights, checking backpropagated gradients against finite differences, and checking the
 * frequencies of multinomial sampling. The constructor installs a GameManager with a seeded
 * generator for each test, and Dispose removes it again. The helpers build a per-element squared
 * error, add up its elements, and start backpropagation from a tensor of ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Tools.Neural;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The game's neural library (Tools.Neural) trains, saves and loads. Its random draws
    /// come from GameManager.instance, so each test installs a GameManager with a seeded generator
    /// (on an inactive object, so its Awake does not run).
    /// </summary>
    [Collection("GameState")]
    public class NeuralTests : IDisposable
    {
        public NeuralTests()
        {
            // The engine is reset before the GameManager object is made, so each test starts from
            // a clean engine state.
            EngineHost.Reset();
            GameObject go = new GameObject("GameManager");
            go.SetActive(false);
            GameManager.instance = go.AddComponent<GameManager>();
            GameManager.instance.random = new System.Random(25);
        }

        public void Dispose()
        {
            // The static is cleared so that a later test never sees this test's manager or its
            // generator.
            GameManager.instance = null;
            EngineHost.Reset();
        }

        /// <summary>Linear(2,8) → ReLU → Linear(8,1), built only from the library's own parts.</summary>
        class SmallNet : Module
        {
            public Linear hidden = new Linear(2, 8);
            public Linear output = new Linear(8, 1);

            /// <summary>
            /// Parameters are registered with hidden's first and output's second. Two SmallNets
            /// therefore list their parameters in the same order, which the save and load test
            /// relies on when it compares them by index.
            /// </summary>
            public override void RegisterParameters(List<Parameter> parameters)
            {
                hidden.RegisterParameters(parameters);
                output.RegisterParameters(parameters);
            }

            public Variable Run(Variable x)
            {
                return output.Run(new ReLU(hidden.Run(x)));
            }
        }

        static Tensor<float> Vector(params float[] values)
        {
            // Makes a one-dimensional tensor whose shape is its length; for example, Vector(a, b)
            // has shape [2].
            return new Tensor<float>(values, new[] { values.Length });
        }

        /// <summary>Squared error per element; its gradient is started with ones, as for a sum.</summary>
        static Variable SquaredError(Variable prediction, Tensor<float> target)
        {
            // The difference node d feeds both inputs of Mul, so backpropagation must add the two
            // contributions to it.
            Variable d = new Sub(prediction, new Constant(target));
            return new Mul(d, d);
        }

        static float Sum(Variable v)
        {
            float s = 0;
            foreach (float f in v.GetValue().data) s += f;
            return s;
        }

        static void Backward(Variable loss)
        {
            // The loss is registered as a gradient source before the gradient is supplied. The
            // ones tensor takes its shape from the loss value.
            loss.RegisterGradientSource();
            loss.SupplyGradient(Tensor<float>.ShapeOf(loss.GetValue()).Fill(1f));
        }

        [Fact]
        public void TrainingWithAdamLowersTheLoss()
        {
            var rng = new System.Random(1);
            var xs = new List<Tensor<float>>();
            var ys = new List<Tensor<float>>();
            for (int i = 0; i < 16; i++)
            {
                // Both inputs are drawn in [-1, 1). The separate generator with seed 1 keeps the
                // data apart from the library's draws.
                float a = (float) (rng.NextDouble() * 2 - 1), b = (float) (rng.NextDouble() * 2 - 1);
                xs.Add(Vector(a, b));
                // The target a*b + 0.5a is not linear in the inputs, so fitting it needs the ReLU
                // hidden layer.
                ys.Add(Vector(a * b + 0.5f * a));
            }

            var net = new SmallNet();
            var adam = new Adam(net.GetParameters(), 0.02f);
            Func<bool, float> epoch = train =>
            {
                float total = 0;
                // Gradients are cleared once per training epoch, so all 16 samples run backward
                // before the single Update.
                if (train) adam.ClearGradient();
                for (int i = 0; i < xs.Count; i++)
                {
                    Variable loss = SquaredError(net.Run(new Constant(xs[i])), ys[i]);
                    total += Sum(loss);
                    if (train) Backward(loss);
                }
                if (train) adam.Update();
                // Returns the mean loss per sample.
                return total / xs.Count;
            };

            // With train false, an epoch only measures the loss and changes no weights.
            float before = epoch(false);
            for (int e = 0; e < 300; e++) epoch(true);
            float after = epoch(false);

            // 300 full-batch steps must bring the mean loss below half of its starting value.
            Assert.True(after < before * 0.5f, "loss " + before + " -> " + after);
        }

        [Fact]
        public void SavedWeightsLoadBackEqual()
        {
            // A random GUID name keeps concurrent runs from sharing a file, and the finally block
            // deletes the file.
            string path = Path.Combine(Path.GetTempPath(), "neural-" + Guid.NewGuid().ToString("N") + ".bin");
            try
            {
                var saved = new SmallNet();
                saved.Save(path);

                var loaded = new SmallNet();
                Parameter[] a = saved.GetParameters(), b = loaded.GetParameters();
                // Checks first that two fresh nets differ; otherwise equality after Load would
                // prove nothing.
                Assert.NotEqual(a[0].GetValue().data, b[0].GetValue().data);

                loaded.Load(path);
                Assert.Equal(a.Length, b.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    Assert.Equal(a[i].GetValue().shape, b[i].GetValue().shape);
                    Assert.Equal(a[i].GetValue().data, b[i].GetValue().data);
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// A 2-D Concat lays its inputs out row by row, and backpropagated parameter gradients match
        /// central finite differences through Reshape, MatMul (with Transpose), Concat, Softmax, Exp
        /// and a node used twice.
        /// </summary>
        [Fact]
        public void GradientsMatchFiniteDifferences()
        {
            var lin1 = new Linear(3, 4);
            var lin2 = new Linear(3, 2);
            Tensor<float> x = Vector(0.3f, -0.7f, 0.5f);
            // The six targets are the 2×3 softmax output flattened by rows. Each row sums to 1,
            // for example 0.6 + 0.1 + 0.3.
            Tensor<float> target = Vector(0.6f, 0.1f, 0.3f, 0.2f, 0.5f, 0.3f);
            Variable a = null, b = null;
            Func<Variable> build = () =>
            {
                // Four exponentiated outputs form a 2×2 block and two linear outputs form a 2×1
                // block, so joining on axis 1 gives 2×3.
                a = new Reshape(new Exp(lin1.Run(new Constant(x))), 2, 2);
                b = new Reshape(lin2.Run(new Constant(x)), 2, 1);
                // Each call rebuilds the graph, so it reads the weights as they are at that
                // moment.
                return new Concat(a, b, 1);
            };
            Func<Variable, Variable> lossOf = joined => SquaredError(new Reshape(new Softmax(joined, 1), 6), target);

            var parameters = new List<Parameter>();
            lin1.RegisterParameters(parameters);
            lin2.RegisterParameters(parameters);
            Variable z = build();
            // Row i of the join is row i of a followed by row i of b.
            Tensor<float> zv = z.GetValue();
            Assert.Equal(new[] { 2, 3 }, zv.shape);
            for (int i = 0; i < 2; i++)
                Assert.Equal(new[] { a.GetValue().GetElement(i, 0), a.GetValue().GetElement(i, 1), b.GetValue().GetElement(i, 0) },
                    new[] { zv.GetElement(i, 0), zv.GetElement(i, 1), zv.GetElement(i, 2) });
            Backward(lossOf(z));

            const float eps = 1e-2f;
            foreach (Parameter p in parameters)
            {
                float[] w = p.GetValue().data;
                for (int i = 0; i < w.Length; i++)
                {
                    float keep = w[i];
                    w[i] = keep + eps;
                    float up = Sum(lossOf(build()));
                    w[i] = keep - eps;
                    float down = Sum(lossOf(build()));
                    // The weight is restored so that the next weight's difference is taken at the
                    // original point.
                    w[i] = keep;

                    // The central difference has error of order eps², here about 1e-4.
                    float numeric = (up - down) / (2 * eps);
                    // The tolerance is 1e-3 plus 1% of the numeric value; for a numeric gradient
                    // of 0.5 it allows 0.006.
                    Assert.True(Math.Abs(numeric - p.gradient.data[i]) < 1e-3f + 1e-2f * Math.Abs(numeric),
                        "numeric " + numeric + " vs backprop " + p.gradient.data[i]);
                }
            }
        }

        /// <summary>ModManager draws crate mods with SampleMultinomial: frequencies follow the weights.</summary>
        [Fact]
        public void SampleMultinomialFollowsTheProbabilities()
        {
            float[] p = { 0.5f, 0f, 0.25f, 0.25f };
            int[] counts = new int[p.Length];
            // For p = 0.5, the sampled frequency has a standard deviation of sqrt(0.25 / 20000) ≈
            // 0.0035, so the ±0.02 band is about 5.7 standard deviations wide.
            const int n = 20000;
            for (int i = 0; i < n; i++) counts[TensorUtils.SampleMultinomial(p)]++;

            // An entry with zero weight must never be drawn.
            Assert.Equal(0, counts[1]);
            for (int i = 0; i < p.Length; i++)
                Assert.InRange(counts[i] / (float) n, p[i] - 0.02f, p[i] + 0.02f);
        }
    }
}
