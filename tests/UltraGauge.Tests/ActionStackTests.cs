/*
 * Tests ActionStack's undo and redo, its dropping of undone steps, its merging of steps, its jumps
 * by ActionIndex and its save point. They use AddAction, which changes a shared Counter, so Value
 * shows which steps are applied. The tests never call Do through the stack for the first run of a
 * step: Apply does it, and the stack only undoes and redoes it.
 */
using UltraGauge.Actions;
using Xunit;

namespace UltraGauge.Tests
{
	public class ActionStackTests
	{
		/// <summary>
		/// Shared by every action of a test: 1, 10 and 100 leave distinct sums, so each Value shows
		/// which steps are in force.
		/// </summary>
		private class Counter
		{
			public int Value;
		}

		/// <summary>Adds an amount to a counter; successive ones merge when allowed.</summary>
		private class AddAction : Action
		{
			private readonly Counter counter;
			private int amount;
			private readonly bool merges;

			public AddAction(Counter counter, int amount, bool merges = false)
			{
				this.counter = counter;
				this.amount = amount;
				this.merges = merges;
			}

			public override void Do()
			{
				counter.Value += amount;
			}

			public override void Undo()
			{
				counter.Value -= amount;
			}

			public override bool SupportsAggregation => merges;

			/// <summary>
			/// Folds the newer action's amount into this one, so after adding 1 and then 2 a single
			/// action holds 3 and one Undo takes off both; the cast assumes the other action is an
			/// AddAction.
			/// </summary>
			public override bool AggregateWith(Action action)
			{
				amount += ((AddAction)action).amount;
				return true;
			}

			public override string Tag => "Add";
		}

		/// <summary>
		/// Does the action before it is pushed, since AddAction records an action that has already
		/// been applied.
		/// </summary>
		private static AddAction Apply(ActionStack stack, Counter c, int amount, bool merges = false)
		{
			AddAction a = new AddAction(c, amount, merges);
			a.Do();
			stack.AddAction(a);
			return a;
		}

		[Fact]
		public void UndoAndRedoWalkTheStack()
		{
			ActionStack stack = new ActionStack();
			Counter c = new Counter();
			Apply(stack, c, 1);
			Apply(stack, c, 10);

			Assert.True(stack.Undo());
			Assert.Equal(1, c.Value);
			Assert.True(stack.CanRedo);
			Assert.True(stack.Undo());
			Assert.Equal(0, c.Value);
			Assert.False(stack.Undo());
			Assert.False(stack.CanUndo);

			Assert.True(stack.Redo());
			Assert.True(stack.Redo());
			Assert.Equal(11, c.Value);
			Assert.False(stack.Redo());
		}

		[Fact]
		public void AddingAfterUndoDiscardsTheUndoneActions()
		{
			ActionStack stack = new ActionStack();
			Counter c = new Counter();
			Apply(stack, c, 1);
			Apply(stack, c, 10);
			stack.Undo();
			Apply(stack, c, 100);

			Assert.Equal(2, stack.Stack.Count);
			Assert.False(stack.CanRedo);
			stack.Undo();
			stack.Undo();
			Assert.Equal(0, c.Value);
		}

		[Fact]
		public void SuccessiveActionsMergeUnlessBlocked()
		{
			ActionStack stack = new ActionStack();
			Counter c = new Counter();
			Apply(stack, c, 1, merges: true);
			Apply(stack, c, 2, merges: true);
			Assert.Single(stack.Stack);

			stack.LastAction.BlockAggregation();
			Apply(stack, c, 4, merges: true);
			Assert.Equal(2, stack.Stack.Count);

			stack.Undo();
			stack.Undo();
			Assert.Equal(0, c.Value);
		}

		[Fact]
		public void ActionIndexReplaysEveryStepBetween()
		{
			ActionStack stack = new ActionStack();
			Counter c = new Counter();
			Apply(stack, c, 1);
			Apply(stack, c, 10);
			Apply(stack, c, 100);

			// With three steps at index 2, index 0 undoes 100 and 10, leaving 1; index 2 then
			// redoes both, back to 111.
			stack.ActionIndex = 0;
			Assert.Equal(1, c.Value);
			Assert.Equal(0.25, stack.Stack[2].Opacity);
			stack.ActionIndex = 2;
			Assert.Equal(111, c.Value);
			Assert.Equal(1.0, stack.Stack[2].Opacity);
		}

		[Fact]
		public void SavePointIsLostWhenItsActionIsDiscarded()
		{
			ActionStack stack = new ActionStack();
			Counter c = new Counter();
			Apply(stack, c, 1);
			Apply(stack, c, 10);
			stack.Saved();
			Assert.Equal(1, stack.LastSaveActionIndex);

			stack.Undo();
			Assert.Equal(1, stack.LastSaveActionIndex);
			Apply(stack, c, 100);
			// The undone step at index 1 was the saved one, and the new step discards it, so the
			// save index becomes -2.
			Assert.Equal(-2, stack.LastSaveActionIndex);
		}

		[Fact]
		public void SavePointIsLostWhenAStepMergesIntoIt()
		{
			// Drag, save, drag again: the second drag merges into the saved step.
			ActionStack stack = new ActionStack();
			Counter c = new Counter();
			Apply(stack, c, 1, merges: true);
			stack.Saved();
			Apply(stack, c, 2, merges: true);
			Assert.Single(stack.Stack);

			// The window's test after undo and redo: the changed project is not the saved one.
			stack.Undo();
			stack.Redo();
			// One merged step leaves both indexes at 0, so this holds only if the merge into the
			// saved step dropped the save point.
			Assert.NotEqual(stack.ActionIndex, stack.LastSaveActionIndex);
		}
	}
}
