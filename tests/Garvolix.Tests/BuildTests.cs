using Xunit;

public class BuildTests
{
	[Fact]
	public void StubsLoad()
	{
		Assert.NotNull(typeof(Program).Assembly);
	}
}
