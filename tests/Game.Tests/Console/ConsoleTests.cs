// Console lines run through the first commit's commands, and a first-commit script playing a sound group through MasterAudio.
using System.IO;
using DarkTonic.MasterAudio;
using LunarPlugin;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

public class ConsoleTests
{
	/// <summary>
	/// Lunar writes everything it prints here, so a test can read a command's output; the builder
	/// is cleared between commands so that each check sees only the newest lines.
	/// </summary>
	private readonly StringWriter output = new StringWriter();

	public ConsoleTests()
	{
		PlayerLoop.Reset();
		Lunar.Output = output;
		// The selection is a static that the object commands act on, so it is cleared before each
		// test.
		ObjectCommandData.primarySelection = null;
	}

	[Fact]
	public void TypedLineRunsCommandWithConvertedArgumentsAndBadLinePrintsError()
	{
		GameObject selected = new GameObject("Flash");
		MainMenuLightningFlash flash = selected.AddComponent<MainMenuLightningFlash>();
		ObjectCommandData.primarySelection = selected;

		// The text "2.5" is converted to a float and written to the named field of that component
		// on the selected object.
		Assert.True(Lunar.Execute("set_object_float MainMenuLightningFlash thunderDelay 2.5"));
		Assert.Equal(2.5f, flash.thunderDelay);
		Lunar.Execute("print_object_field MainMenuLightningFlash thunderDelay");
		Assert.Equal("thunderDelay=2.5", output.ToString().Trim());

		output.GetStringBuilder().Clear();
		// If an argument does not convert, the whole command fails: Execute returns false, the
		// field keeps 2.5 and an error line is printed.
		Assert.False(Lunar.Execute("set_object_float MainMenuLightningFlash thunderDelay soon"));
		Assert.Equal(2.5f, flash.thunderDelay);
		Assert.StartsWith("error:", output.ToString());

		output.GetStringBuilder().Clear();
		// A misspelt command name also returns false and prints an error.
		Assert.False(Lunar.Execute("set_object_flot MainMenuLightningFlash thunderDelay 1"));
		Assert.StartsWith("error:", output.ToString());
	}

	[Fact]
	public void ShortOptionSetsCommandFieldBeforeExecute()
	{
		GameObject selected = new GameObject("Flash");
		selected.AddComponent<MainMenuLightningFlash>();
		selected.AddComponent<BoxCollider>();
		ObjectCommandData.primarySelection = selected;

		// -c limits the listing to the named component, so the BoxCollider on the same object is
		// left out.
		Assert.True(Lunar.Execute("list_object_fields \"public\" -c MainMenuLightningFlash"));

		string text = output.ToString();
		Assert.Contains("Fields for MainMenuLightningFlash:", text);
		Assert.Contains("thunderDelay(Single)", text);
		Assert.DoesNotContain("BoxCollider", text);
	}

	[Fact]
	public void LightningFlashLeavesThunderGroupPlaying()
	{
		new GameObject("MasterAudio").AddComponent<MasterAudio>();
		GameObject flash = new GameObject("Flash");
		flash.AddComponent<Animation>();
		MainMenuLightningFlash lightning = flash.AddComponent<MainMenuLightningFlash>();
		// Equal minimum and maximum take the random spread out of the time between flashes.
		lightning.minTimeBetweenFlash = 2f;
		lightning.maxTimeBetweenFlash = 2f;
		lightning.thunderDelay = 1.2f;

		PlayerLoop.RunFrames(30);
		Assert.False(MasterAudio.IsSoundGroupPlaying("ThunderClap3"));
		Assert.True(PlayerLoop.RunUntil(() => MasterAudio.IsSoundGroupPlaying("ThunderClap3"), 60));
	}
}
