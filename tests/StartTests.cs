using System.Collections.Generic;
using Xunit;

namespace Tests
{
	public class StartTests
	{
		[Fact]
		public void FirstStartLogsInAndReachesHome ()
		{
			string output = Play.Run (null, "show");
			Assert.Contains ("API ap_login", output);
			Assert.Contains ("API ap_get_init_data {api_key=a1b2c3d4e5f6}", output);
			string screen = Play.Screen (output);
			Assert.Contains ("== Home", screen);
			Assert.Contains ("Home/coins  \"12,500\"", screen);
		}
	}
}
