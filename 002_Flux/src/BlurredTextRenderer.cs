/*
 * Renders a UI Text through a camera into a square render texture, then blurs that texture over
 * one or more frames. RenderText takes two textures from the pool when they are not already held,
 * sets the string and moves to the Text state. The next Update renders the camera into text1RTT,
 * and later Updates blit back and forth between the two textures with the blur material until
 * blurSteps passes are done. Callers poll IsFinished and read the result from text1RTT.
 */
using UnityEngine;
using UnityEngine.UI;

public class BlurredTextRenderer : MonoBehaviour {
	/// <summary>
	/// Idle and Finished are read through IsReady and IsFinished, Text and Blur are advanced by
	/// Update, and RenderText and Reset restart the cycle.
	/// </summary>
	private enum RenderState {
		Idle,
		Text,
		Blur,
		Finished
	}

	/// <summary>
	/// Static, so one material is shared by every instance, built from the blurShader of whichever
	/// instance asks first.
	/// </summary>
	static Material m_Material = null;

	public Text targetText;
	public RenderTexture text1RTT;
	public RenderTexture text2RTT;
	public Camera targetCamera;
	public Shader blurShader;
	public RenderTexturePool rttPool;
	public int textureSize = 512;
	public int blurSteps = 2;
	public int blurStepsPerUpdate = 2;
	public float blurSpread = 0.6f;
	private RenderState currentState;
	private int currentBlur;

	protected Material material {
		get {
			if (m_Material == null) {
				m_Material = new Material(blurShader);
				// DontSave keeps the generated material out of saved scenes and assets.
				m_Material.hideFlags = HideFlags.DontSave;
			}
			return m_Material;
		}
	}

	public void RenderText(string str) {
		if (text1RTT == null) {
			// Textures come from the pool; the scratch one goes back to it once blurring finishes,
			// the result on destroy.
			text1RTT = rttPool.GetRenderTexture(textureSize, textureSize, 0, RenderTextureFormat.Default);
			text1RTT.useMipMap = false;
		}

		if (text2RTT == null) {
			text2RTT = rttPool.GetRenderTexture(textureSize, textureSize, 0, RenderTextureFormat.Default);
			text2RTT.useMipMap = false;
		}

		targetText.text = str;
		currentState = RenderState.Text;
		currentBlur = 0;
	}

	/// <summary>
	/// Renders the camera once with the text hidden, into whatever target it still holds, so the
	/// texture no longer shows the last string.
	/// </summary>
	public void Reset() {
		targetText.enabled = false;
		targetCamera.Render();
		targetText.enabled = true;
		currentState = RenderState.Idle;
	}

	public bool IsFinished {
		get {
			return currentState == RenderState.Finished;
		}
	}

    public bool IsReady {
        get {
			return currentState == RenderState.Idle;
        }
    }

	void OnDestroy() {
		if (text1RTT != null) {
			rttPool.PushRenderTexture(text1RTT);
			text1RTT = null;
		}
		if (text2RTT != null) {
			rttPool.PushRenderTexture(text2RTT);
			text2RTT = null;
		}
	}

	/// <summary>
	/// The camera keeps text1RTT as its target after the Text step, so later camera renders also
	/// land there.
	/// </summary>
	void Update() {
		if (currentState == RenderState.Text) {
			targetCamera.targetTexture = text1RTT;
			targetCamera.Render();
			currentState = RenderState.Blur;
		} else if (currentState == RenderState.Blur) {
			Material cachedMat = material;
			cachedMat.SetFloat("_BlurOffset", blurSpread);
			// Caps the work per frame, for example blurSteps 4 with blurStepsPerUpdate 2 finishes
			// over two frames.
			for (int i = 0; i < blurStepsPerUpdate; i++) {
				if (currentBlur >= blurSteps) {
					break;
				}
				// Each pass blurs into text2RTT and back, so the blurred image always ends in
				// text1RTT.
				Graphics.Blit(text1RTT, text2RTT, cachedMat);
				Graphics.Blit(text2RTT, text1RTT, cachedMat);
				currentBlur++;
			}
			if (currentBlur >= blurSteps) {
				currentState = RenderState.Finished;
				// The scratch texture goes back to the pool here; text1RTT holds the result as the
				// camera's target and goes back on destroy.
				rttPool.PushRenderTexture(text2RTT);
				text2RTT = null;
			}
		}
	}
}
