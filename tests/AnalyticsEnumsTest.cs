using Xunit;

public class AnalyticsEnumsTest
{
	[Fact]
	public void DefaultStatusReadsAsFailed()
	{
		Assert.Equal(Analytics.EventRecordStatus.Failed, default(Analytics.EventRecordStatus));
	}
}
