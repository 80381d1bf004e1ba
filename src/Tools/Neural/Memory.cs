namespace Tools.Neural
{
    /// <summary>
    /// Ring buffer of past output groups; once full, each new entry overwrites the oldest.
    /// </summary>
    public class Memory
    {
        private Variable[][] outputs;
        private int bufferOffset;

        public Memory(int length)
        {
            this.outputs = new Variable[length][];
            this.bufferOffset = 0;
        }

        /// <summary>
        /// Copy constructor with possibility to lengthen it.
        /// This is usefl when creating a memory for a subgraph.
        /// </summary>
        public Memory(Memory other, int length)
        {
            this.outputs = new Variable[length][];
            this.bufferOffset = 0;
            for (int i = 0; i < length; i++)
            {
                // Walks backwards from the newest entry, so slot 0 gets the newest output and
                // later slots older ones. Example: with 3 slots and bufferOffset 1, slots 0, 1, 2
                // take other's entries 0, 2, 1.
                if (i < other.outputs.Length)
                    outputs[i % length] = other.outputs[(other.bufferOffset + other.outputs.Length - i - 1) % other.outputs.Length];
            }
        }

        /// <summary>
        /// Remember each output.
        /// </summary>
        public void Remember(Variable[] output)
        {
            outputs[bufferOffset] = output;
            // Example: with length 4, offsets run 0, 1, 2, 3, 0 and so on.
            bufferOffset = (bufferOffset + 1) % outputs.Length;
        }

        /// <summary>
        /// Supplies the negated reward as gradient to every remembered output.
        /// </summary>
        public void RegisterReward(float r)
        {
            // Negated so that gradient descent on g increases the reward.
            float g = -r;

            // Register gradient source for each output.
            for (int i = 0; i < outputs.Length; i++)
                if (outputs[i] != null)
                    foreach (Variable o in outputs[i])
                        o.RegisterGradientSource();

            // Supply each output.
            for (int i = 0; i < outputs.Length; i++)
                if (outputs[i] != null)
                    foreach (Variable o in outputs[i])
                        o.SupplyGradient(Tensor<float>.ShapeOf(o.GetValue()).Fill(g));
        }
    }
}
