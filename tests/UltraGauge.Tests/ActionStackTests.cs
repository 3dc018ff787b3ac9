using UltraGauge.Actions;
using Xunit;

namespace UltraGauge.Tests
{
	public class ActionStackTests
	{
		[Fact]
		public void Placeholder()
		{
			Assert.NotNull(typeof(ActionStack));
		}
	}
}
