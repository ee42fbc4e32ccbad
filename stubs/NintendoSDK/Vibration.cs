// Stand-in for the Nintendo SDK's nn.hid vibration structs: plain structs; the native parser they go to is never called here.
namespace nn.hid
{
	public struct VibrationFileInfo
	{
	}

	public struct VibrationFileParserContext
	{
	}

	public struct VibrationValue
	{
	}
}
