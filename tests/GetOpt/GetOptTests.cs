using System.Linq;
using WelmeVio.GetOpt;
using Xunit;

namespace WelmeVio.Tests.GetOptTests
{
	public class GetOptTests
	{
		[Fact]
		public void OptionsTakeTheirValuesAndTheRestIsRemainder()
		{
			var getOpt = new GetOpt.GetOpt(new[] { "-a", "file", "-b", "value", "--apple" }, "ab:", new[] { "--apple", "--banana=" });

			Assert.Equal(new[] { "-a", "-b", "--apple" }, getOpt.Select(o => o.Flag).ToArray());
			Assert.True(getOpt.LookupOpt("-b", out var value));
			Assert.Equal("value", value);
			Assert.Equal(new[] { "file" }, getOpt.GetRemainder().ToArray());
		}

		[Fact]
		public void UndeclaredOptionAndMissingValueAreRejected()
		{
			Assert.Equal("-x", Assert.Throws<InvalidOptionException>(() => new GetOpt.GetOpt(new[] { "-x" }, "ab:")).Flag);
			Assert.Throws<MissingArgumentException>(() => new GetOpt.GetOpt(new[] { "-b", "-a" }, "ab:"));
			Assert.Throws<MissingArgumentException>(() => new GetOpt.GetOpt(new[] { "--banana" }, "", new[] { "--banana=" }));
		}
	}
}
