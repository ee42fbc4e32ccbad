/*
 * Sample job that sleeps about 1.2 seconds while building a status message, which GetMessage reads
 * back.
 */
using System.Text;
using System.Threading;

namespace PelsaVo
{
	public class TestThreadedJob : ThreadedJob
	{
		private StringBuilder stringBuilder;
		
		public TestThreadedJob()
		{
		}
		
		protected override void RunImpl()
		{
			stringBuilder = new StringBuilder();
			stringBuilder.Append("Starting test thread run... ");
			Thread.Sleep(1000);
			stringBuilder.Append("Slept for a 1 second... ");
			Thread.Sleep(200);
			stringBuilder.Append("Finished");
		}
		
		public string GetMessage()
		{
			// RunImpl must have run first, because the builder is created only there.
			return stringBuilder.ToString();
		}
	}
}
