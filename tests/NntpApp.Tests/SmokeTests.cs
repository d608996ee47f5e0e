using Xunit;

public class SmokeTests
{
	[Fact]
	public void QuotedPrintableDecodes()
	{
		bool soft;
		Assert.Equal("A", NntpApp.nntp.codec.QuotedPrintable.Decode("=41=", out soft));
		Assert.True(soft);
	}
}
