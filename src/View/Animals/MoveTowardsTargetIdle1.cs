/*
 * A special move that only changes the reported name to MoveTowardsTargetIdle1.
 */
namespace View.Animals {
	public class MoveTowardsTargetIdle1 : MoveTowardsTargetSpecial {
		public override string GetNameForStep() {
			return "MoveTowardsTargetIdle1";
		}
	}
}
