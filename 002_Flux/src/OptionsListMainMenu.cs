/*
 * A main-menu option list driven by the keyboard or by InputManager for one player index. Update
 * moves the selection up or down and plays soundOnChange when a move succeeds, or it sends the
 * current item's click message on confirm. UpdateSelectedItem keeps two sword sprites level with
 * the selected item.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class OptionsListMainMenu : UIOptionsList {

    public tk2dSprite selectionSwordLeft;
    public tk2dSprite selectionSwordRight;
	public bool hasFocus = true;
	public string soundOnChange = string.Empty;

    public int playerInputIndex = -1;

    public override void UpdateSelectedItem()
    {
        base.UpdateSelectedItem();

        // Only y is copied, so each sword keeps its own x and z and stays beside the new item.
        float newY = CurrentItem.transform.localPosition.y;
        if (selectionSwordLeft != null)
        {
            selectionSwordLeft.transform.localPosition = new Vector3(selectionSwordLeft.transform.localPosition.x, newY,
                selectionSwordLeft.transform.localPosition.z);
        }
        if (selectionSwordRight != null)
        {
            selectionSwordRight.transform.localPosition = new Vector3(selectionSwordRight.transform.localPosition.x, newY,
                selectionSwordRight.transform.localPosition.z);
        }
    }

    public void Update()
    {
        if (InputManager.Instance == null)
            return;

        // Only one branch runs per frame, checked in the order up, down, confirm, cancel, so
        // pressing up and down together moves up.
        if (Input.GetKeyDown(KeyCode.UpArrow) || InputManager.Instance.GetActionThisFrame(InputManager.ActionType.Up, playerInputIndex))
        {
            // The sound plays only when MoveUp reports a move and a sound name is set.
            if(MoveUp() && soundOnChange != string.Empty)
                MasterAudio.PlaySound(soundOnChange);
        }
        else if (Input.GetKeyDown(KeyCode.DownArrow) || InputManager.Instance.GetActionThisFrame(InputManager.ActionType.Down, playerInputIndex))
        {
            if (MoveDown() && soundOnChange != string.Empty)
                MasterAudio.PlaySound(soundOnChange);
        }
        else if (Input.GetKeyDown(KeyCode.Return) || InputManager.Instance.GetActionThisFrame(InputManager.ActionType.Attack1, playerInputIndex) || InputManager.Instance.GetActionThisFrame(InputManager.ActionType.Jump, playerInputIndex))
        {
            // Return, Attack1 or Jump confirms by sending the item's configured click method name.
            CurrentItem.uiItem.DoSendMessage(CurrentItem.uiItem.SendMessageOnClickMethodName);
        }
        else if (InputManager.Instance.GetActionThisFrame(InputManager.ActionType.Cancel, playerInputIndex))
        {
           
        }
    }

}
