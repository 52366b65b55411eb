/*
 * Polls keyboard, mouse and the current gamepad once per call and folds them into a movement
 * vector and per-frame action flags. It also tracks which device was used last, so button prompts
 * can switch between keyboard, generic pad and Sony layouts. It reports when the pad in use
 * changes or disappears. Every flag except Guard and Move is set only on the frame its button went
 * down, so `Poll` should be called once per frame before the flags are read.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace EmberGrove
{
    public sealed class GroveInput
    {
        public Vector2 Move { get; private set; }
        public bool Guard, Inventory, Cast, NextSpell, Growth, Attack, Dodge, Interact, Pause, Confirm, Cancel;
        public bool UsingPad { get; private set; }
        /// <summary>
        /// True only on a poll where a pad was in use and the last seen pad is now missing or has a
        /// different device id.
        /// </summary>
        public bool Disconnected;
        /// <summary>
        /// Zero means no pad was present on the previous poll.
        /// </summary>
        int lastPadId;
        public bool Sony { get; private set; }
        /// <summary>
        /// Text for the interact button prompt, following the last device used.
        /// </summary>
        public string InteractLabel => !UsingPad ? "E" : !Sony ? "A" : "×";
        public string Help => !UsingPad ? "WASD / 방향키  이동     J / 좌클릭  공격     SPACE  회피     E  대화 / 사용     Q  소지품     F 방어     ESC 메뉴"
            : !Sony ? "L스틱 / 방향패드  이동     X  공격     B  회피     A  대화 / 사용     Y  소지품     LT 방어     MENU 메뉴"
            : "L스틱 / 방향키  이동     □  공격     ○  회피     ×  대화 / 사용     △  소지품     L2 방어     OPTIONS 메뉴";
        public string MenuHelp => !UsingPad ? "↑↓  선택    ENTER  확인    ESC  돌아가기" : !Sony ? "방향패드  선택    A  확인    B  돌아가기" : "방향키  선택    ×  확인    ○  돌아가기";
        public void Poll()
        {
            var keyboard = Keyboard.current;
            var mouse = Mouse.current;
            var pad = Gamepad.current;
            var keys = Vector2.zero;
            if (keyboard != null)
            {
                // Normalised so diagonals are not faster: (1,1) becomes about (0.707,0.707);
                // opposite keys cancel to zero, and normalising zero stays zero.
                keys = new Vector2((keyboard.dKey.isPressed || keyboard.rightArrowKey.isPressed ? 1 : 0) - (keyboard.aKey.isPressed || keyboard.leftArrowKey.isPressed ? 1 : 0), (keyboard.wKey.isPressed || keyboard.upArrowKey.isPressed ? 1 : 0) - (keyboard.sKey.isPressed || keyboard.downArrowKey.isPressed ? 1 : 0)).normalized;
            }
            var stick = pad == null ? Vector2.zero : pad.leftStick.ReadValue();
            // A d-pad pressed past the 0.1 dead zone overrides the left stick.
            if (pad != null && pad.dpad.ReadValue().sqrMagnitude > .01f) stick = pad.dpad.ReadValue();
            // Computed before `lastPadId` is updated below, so it compares against the previous
            // poll's pad.
            Disconnected = UsingPad && lastPadId != 0 && (pad == null || pad.deviceId != lastPadId);
            if (pad == null) UsingPad = false;
            // Pad activity is checked first, so it wins over keyboard or mouse input in the same
            // frame; the else branch reads as (any key pressed) or (left click), because && binds
            // tighter than ||.
            if (pad != null && (stick.sqrMagnitude > .01f || pad.buttonNorth.wasPressedThisFrame || pad.buttonSouth.wasPressedThisFrame || pad.buttonWest.wasPressedThisFrame || pad.buttonEast.wasPressedThisFrame || pad.startButton.wasPressedThisFrame || pad.leftTrigger.isPressed || pad.leftShoulder.wasPressedThisFrame || pad.rightShoulder.wasPressedThisFrame || pad.selectButton.wasPressedThisFrame)) UsingPad = true;
            else if (keyboard != null && keyboard.anyKey.wasPressedThisFrame || mouse != null && mouse.leftButton.wasPressedThisFrame) UsingPad = false;
            if (pad != null) { lastPadId = pad.deviceId; Sony = pad is UnityEngine.InputSystem.DualShock.DualShockGamepad || pad.description.manufacturer == "Sony Interactive Entertainment"; }
            else lastPadId = 0;
            // Held movement keys take priority over the stick or d-pad; the result is capped at
            // length 1.
            Move = Vector2.ClampMagnitude(keys.sqrMagnitude > 0 ? keys : stick, 1);
            // Guard is a held state, not a single-frame press.
            Guard = (keyboard != null && keyboard.fKey.isPressed) || (pad != null && pad.leftTrigger.isPressed);
            Inventory = (keyboard != null && keyboard.qKey.wasPressedThisFrame) || (pad != null && pad.buttonNorth.wasPressedThisFrame);
            Attack = (keyboard != null && keyboard.jKey.wasPressedThisFrame) || (mouse != null && mouse.leftButton.wasPressedThisFrame) || (pad != null && pad.buttonWest.wasPressedThisFrame);
            Growth = (keyboard != null && keyboard.cKey.wasPressedThisFrame) || (pad != null && pad.selectButton.wasPressedThisFrame);
            Cast = (keyboard != null && keyboard.kKey.wasPressedThisFrame) || (mouse != null && mouse.rightButton.wasPressedThisFrame) || (pad != null && pad.rightShoulder.wasPressedThisFrame);
            NextSpell = (keyboard != null && keyboard.rKey.wasPressedThisFrame) || (pad != null && pad.leftShoulder.wasPressedThisFrame);
            Dodge = (keyboard != null && keyboard.spaceKey.wasPressedThisFrame) || (pad != null && pad.buttonEast.wasPressedThisFrame);
            Interact = (keyboard != null && keyboard.eKey.wasPressedThisFrame) || (pad != null && pad.buttonSouth.wasPressedThisFrame);
            Pause = (keyboard != null && keyboard.escapeKey.wasPressedThisFrame) || (pad != null && pad.startButton.wasPressedThisFrame);
            // South button sets both Confirm and Interact on the same press.
            Confirm = (keyboard != null && keyboard.enterKey.wasPressedThisFrame) || (pad != null && pad.buttonSouth.wasPressedThisFrame);
            // Cancel reads only the pad's east button, the same press that sets Dodge.
            Cancel = pad != null && pad.buttonEast.wasPressedThisFrame;
        }
    }
}
