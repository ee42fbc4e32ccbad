using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// Camera and object shakes (J22): ShakeEffect moves its object by simplex noise around its place
// and puts it back once the shake has died out.
public class ShakeTests
{
	public ShakeTests()
	{
		PlayerLoop.Reset();
	}

	[Fact]
	public void ShakeWandersWithinItsStrengthAndEndsAtTheStart()
	{
		GameObject crate = new GameObject("Crate");
		crate.transform.localPosition = new Vector3(5f, 1f, 0f);
		ShakeEffect.Shake(crate, new Vector3(0.5f, 0.5f, 0f), 3f, 1f);

		HashSet<float> xs = new HashSet<float>();
		for (int frame = 0; frame < 60; frame++)
		{
			PlayerLoop.Step();
			Vector3 offset = crate.transform.localPosition - new Vector3(5f, 1f, 0f);
			Assert.InRange(offset.x, -0.5f, 0.5f);
			Assert.InRange(offset.y, -0.5f, 0.5f);
			// Past the first third the offset is the noise alone, scaled down as the shake dies.
			if (frame > 25)
			{
				xs.Add(offset.x);
			}
		}
		Assert.True(xs.Count > 20);
		Assert.True(PlayerLoop.RunUntil(() => crate.transform.localPosition == new Vector3(5f, 1f, 0f), 30));
	}
}
