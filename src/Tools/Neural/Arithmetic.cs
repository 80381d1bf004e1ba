/*
 * Elementwise multiplication and subtraction nodes for a computation graph, where Forward combines
 * two tensors indexed in step and Backward turns the output gradient into gradients for both
 * inputs.
 */
namespace Tools.Neural {

using UnityEngine;

public class Mul: BinaryOp {

	public Mul(Variable x, Variable y): base(x, y) { }

	public override void Forward(Tensor<float> x, Tensor<float> y, out Tensor<float> z) {
		z = x.Clone();
		// For example, x=[2,3] and y=[4,5] give z=[8,15].
		for(int i = 0; i < z.data.Length; i++) { z.data[i] *= y.data[i]; }
	}

	/// z = x · y
	/// dz/dx = y →  dx = dz·y
	/// dz/dy = x → dy = dz·x
	public override void Backward(
			Tensor<float> z, Tensor<float> dz,
			Tensor<float> x, Tensor<float> y,
			out Tensor<float> dx, out Tensor<float> dy) {
		// Each gradient starts from its own clone of dz. For example, dz=1, x=2 and y=4 give dx=4
		// and dy=2.
		dx = dz.Clone();
		dy = dz.Clone();
		for(int i = 0; i < dz.data.Length; i++) {
			dx.data[i] *= y.data[i];
			dy.data[i] *= x.data[i];
		}
	}
}

public class Sub: BinaryOp {

	public Sub(Variable x, Variable y): base(x, y) { }

	public override void Forward(Tensor<float> x, Tensor<float> y, out Tensor<float> z) {
		z = x.Clone();
		for(int i = 0; i < z.data.Length; i++) { z.data[i] -= y.data[i]; }
	}

	/// z = x - y
	/// dz/dx = 1 →  dx = dz
	/// dz/dy = -1 → dy = -dz
	public override void Backward(
			Tensor<float> z, Tensor<float> dz,
			Tensor<float> x, Tensor<float> y,
			out Tensor<float> dx, out Tensor<float> dy) {
		dx = dz;
		dy = Tensor<float>.ShapeOf(dz);
		// Each element of dy is the negated gradient, so dz=[1,-2] gives dy=[-1,2].
		for(int i = 0; i < dy.data.Length; i++) { dy.data[i] = -dz.data[i]; }
	}
}

}
