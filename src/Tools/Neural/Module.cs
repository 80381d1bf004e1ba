using System.Collections.Generic;

namespace Tools.Neural
{
	/// <summary>
	/// Neural Architecture module for neural networks.
	/// Keeps track of it's children to optimize them.
	/// The computing modules like Linear use forwards of Variables
	/// to automatically generate derivatives, as it is when performing
	/// neural computation.
	/// </summary>
	public abstract class Module
	{
		public abstract void RegisterParameters(List<Parameter> parameters);

		protected Module() { }

		public Parameter[] GetParameters()
		{
			List<Parameter> list = new List<Parameter>();
			RegisterParameters(list);
			return list.ToArray();
		}

		/// <summary>
		/// The layout is each parameter's floats in RegisterParameters order, four bytes per float,
		/// with no header or lengths.
		/// </summary>
		public byte[] Serialize()
		{
			List<Parameter> list = new List<Parameter>();
			RegisterParameters(list);

			// Get total length.
			int length = 0;
			foreach (Parameter p in list)
				length += p.GetValue().data.Length;

			byte[] result = new byte[length * 4];
			int pos = 0;
			foreach (Parameter p in list)
			{
				float[] data = p.GetValue().data;
				int n = data.Length * 4;
				System.Buffer.BlockCopy(data, 0, result, pos, n);
				pos += n;
			}

			return result;
		}

		/// <summary>
		/// The bytes are copied into the existing parameter arrays; they must come from a module
		/// with the same parameter order and sizes, and a shorter array makes BlockCopy throw.
		/// </summary>
		public void Deserialize(byte[] serialized)
		{
			List<Parameter> list = new List<Parameter>();
			RegisterParameters(list);

			int pos = 0;
			foreach (Parameter p in list)
			{
				float[] data = p.GetValue().data;
				int n = data.Length * 4;
				System.Buffer.BlockCopy(serialized, pos, data, 0, n);
				pos += n;
			}
		}

		public void Save(string path)
		{
			UnityEngine.Debug.Log("Saving to " + path);
			System.IO.File.WriteAllBytes(path, Serialize());
		}

		public void Load(string path)
		{
			if (System.IO.File.Exists(path))
			{
				UnityEngine.Debug.Log("Loading from " + path);
				// A missing file only logs an error and keeps the current weights.
				Deserialize(System.IO.File.ReadAllBytes(path));
			}
			else UnityEngine.Debug.LogError("File non-existent: " + path);
		}
	}
}
