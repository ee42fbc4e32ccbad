/*
 * Shows the character's movement state as a texture on this object's own material copy and plays
 * timed attack poses. Attack chooses a jump, dash or ground attack from the controller state, sets
 * that texture and a timer, and raises the Attack phase. Update counts the timer down and raises
 * the None phase when it runs out; until then it leaves the attack texture in place of the
 * movement textures. CancelAll ends an action without raising any phase.
 */
using UnityEngine;

public class SpriteAnimationController : MonoBehaviour
{
    public delegate void AttackPhaseDelegate( HeroBrain.AttackPhase attackPhase );
    public event AttackPhaseDelegate OnAttackPhaseChanged;

    public enum ActionType
    {
        None,
        Attack,
        JumpAttack,
        DashAttack,
    }

    public RaycastCharacterController characterController;

    public Texture jumpSprite;
    public Texture fallSprite;
    public Texture idleSprite;
    public Texture walkSprite;
    public Texture runSprite;
    public Texture attackSprite;
    public Texture jumpAttackSprite;
    public Texture dashAttackSprite;

    public float attackTime = 0.1f;
    public float jumpAttackTime = 0.1f;
    public float dashAttackTime = 0.1f;

    ActionType currentAction;
    float actionTime;
    Material matCopy;

    void Start()
    {
        var mesh = GetComponent<MeshRenderer>();
        if(mesh != null)
        {
            // Every texture change below goes through matCopy, so the object needs a MeshRenderer
            // for Update and Attack to work.
            matCopy = Instantiate(mesh.material);
            mesh.material = matCopy;
        }
    }

    void Update()
    {
        if(currentAction != ActionType.None)
        {
            actionTime -= Time.deltaTime;
            // The finish is reported with the None phase; Attack sends the Attack phase on start.
            if(actionTime <= 0)
            {
                currentAction = ActionType.None;
                // Send message for finnish attack.
                if(OnAttackPhaseChanged != null)
                    OnAttackPhaseChanged(HeroBrain.AttackPhase.None);
            }
        }
        else
        {
            // AIRBORNE and JUMPING share the jump texture; any state not listed here falls back to
            // idle.
            if (characterController.State == CharacterState.AIRBORNE || characterController.State == CharacterState.JUMPING)
            {
                matCopy.mainTexture = jumpSprite;
            }
            else if (characterController.State == CharacterState.FALLING)
            {
                matCopy.mainTexture = fallSprite;
            }
            else if (characterController.State == CharacterState.RUNNING)
            {
                matCopy.mainTexture = runSprite;
            }
            else if (characterController.State == CharacterState.WALKING)
            {
                matCopy.mainTexture = walkSprite;
            }
            else
            {
                matCopy.mainTexture = idleSprite;
            }
        }
    }

    public void Attack(float timeFactor = 1)
    {
        if (characterController.State == CharacterState.AIRBORNE || characterController.State == CharacterState.JUMPING)
        {
            currentAction = ActionType.JumpAttack;
            actionTime = jumpAttackTime;
            matCopy.mainTexture = jumpAttackSprite;
        }
        else if (characterController.State == CharacterState.RUNNING)
        {
            currentAction = ActionType.DashAttack;
            actionTime = dashAttackTime;
            matCopy.mainTexture = dashAttackSprite;
        }
        else
        {
            currentAction = ActionType.Attack;
            actionTime = attackTime;
            matCopy.mainTexture = attackSprite;
        }

        // timeFactor scales the duration, so attackTime 0.1 with timeFactor 2 lasts 0.2 s.
        actionTime *= timeFactor;

        if (OnAttackPhaseChanged != null)
            OnAttackPhaseChanged(HeroBrain.AttackPhase.Attack);
    }

    public void CancelAll()
    {
        // No phase event is raised here, unlike the timed end in Update.
        actionTime = 0;
        currentAction = ActionType.None;
    }

    /// <summary>
    /// True once no action is playing, whether it timed out or was cancelled.
    /// </summary>
    public bool ActionFinished
    {
        get
        {
            return currentAction == ActionType.None;
        }
    }

    public ActionType CurrentAction
    {
        get
        {
            return currentAction;
        }
    }
}
