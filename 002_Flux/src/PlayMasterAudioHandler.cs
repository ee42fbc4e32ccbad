/*
 * Plays a MasterAudio sound group, in 3D at the owner when one is set, with the volume lowered the
 * farther the owner lies outside the camera's horizontal bounds.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

[AddComponentMenu("Melroto/Handlers/Audio/Play Master Audio")]
public class PlayMasterAudioHandler : TriggerHandler
{
    public string audioName;
    public Transform owner;
    public bool attachToOwner;
    public float volume = 1f;
    public bool fadeOutOfBounds = true;

	public override void HandleTrigger(GameObject other, object[] args)
    {
        float trueVolume = this.volume;
        if (this.fadeOutOfBounds && this.owner != null)
        {
            Vector2 bounds = CameraSystem.Instance.GetCameraBounds();
            float width = bounds.y - bounds.x;
            if (this.owner.position.x < bounds.x)
            {
                // The volume falls linearly over one camera width past the edge. With bounds 0 to
                // 10 and the owner at x = -5, t is 0.5, so a volume of 1 becomes 0.5. Beyond one
                // width, Lerp clamps t and the volume reaches 0.
                trueVolume = Mathf.Lerp(trueVolume, 0f, (bounds.x - this.owner.position.x) / width);
            }
            else if (this.owner.position.x > bounds.y)
            {
                trueVolume = Mathf.Lerp(trueVolume, 0f, (this.owner.position.x - bounds.y) / width);
            }
        }
        if (owner == null)
        {
            MasterAudio.PlaySoundAndForget(audioName, volume);
        }
        else
        {
            MasterAudio.PlaySound3DAndForget(audioName, owner, this.attachToOwner, trueVolume);
        }
	}
}
