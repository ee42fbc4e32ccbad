// Stand-in for the Nintendo SDK's nn.Result: a plain result code split into module and description (no SDK behind it).
namespace nn
{
	public struct Result
	{
		public int innerValue;

		public int GetModule()
		{
			return innerValue & 0x1FF;
		}

		public int GetDescription()
		{
			return (innerValue >> 9) & 0x1FFF;
		}
	}
}
