using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// RaycastCharacterController as the brains drive and read it (State, IsGrounded, Velocity, CurrentDirection, Stun,
// Pause), moved by the first commit's HeroCharacterInput. The stand-in's world holds no ground, so a character falls.
public class CharacterControllerTests
{
	public CharacterControllerTests()
	{
		PlayerLoop.Reset();
	}

	// A hero's controller with its input; a forced move holds the input at dir, as a cutscene walk does.
	static RaycastCharacterController MakeHero(Vector3 dir)
	{
		GameObject go = new GameObject("Hero");
		HeroCharacterInput input = go.AddComponent<HeroCharacterInput>();
		input.forceMove = dir != Vector3.zero;
		input.forceMoveDir = dir;
		return go.AddComponent<RaycastCharacterController>();
	}

	[Fact]
	public void WithNoGroundACharacterFallsAtTheTerminalVelocity()
	{
		RaycastCharacterController controller = MakeHero(Vector3.zero);
		PlayerLoop.RunFrames(120);

		Assert.Equal(CharacterState.FALLING, controller.State);
		Assert.False(controller.IsGrounded());
		Assert.Equal(controller.movement.terminalVelocity, controller.Velocity.y, 3);
		float y = controller.transform.position.y;
		PlayerLoop.Step();
		Assert.Equal(y + controller.movement.terminalVelocity * Time.deltaTime, controller.transform.position.y, 3);
	}

	[Fact]
	public void InputMovesTheCharacterAndTurnsItsFacing()
	{
		RaycastCharacterController controller = MakeHero(new Vector3(-0.5f, 0f, 0f));
		Assert.Equal(1, controller.CurrentDirection);
		PlayerLoop.RunFrames(60);

		// Walking left at the walk speed once accelerated: about 3 units in the second.
		Assert.InRange(controller.transform.position.x, -3.1f, -2.5f);
		Assert.Equal(-controller.movement.walkSpeed, controller.Velocity.x, 3);
		Assert.Equal(-1, controller.CurrentDirection);
	}

	[Fact]
	public void PauseFreezesTheCharacterAndStunStopsItsInput()
	{
		RaycastCharacterController controller = MakeHero(new Vector3(1f, 0f, 0f));
		PlayerLoop.RunFrames(30);
		controller.Pause(0.5f);
		Vector3 paused = controller.transform.position;
		PlayerLoop.RunFrames(20);
		Assert.Equal(paused, controller.transform.position);

		PlayerLoop.RunFrames(20);
		Assert.True(controller.transform.position.y < paused.y);
		controller.Stun(1f);
		float x = controller.transform.position.x;
		PlayerLoop.RunFrames(30);
		Assert.Equal(x, controller.transform.position.x, 3);
		Assert.Equal(CharacterState.FALLING, controller.State);
	}
}
