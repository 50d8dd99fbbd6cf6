/*
 * Turns the raw state of four game pads into per-frame button presses, hold times, stick crossings
 * and timed rumble. Update must run once a frame before any query. It moves each pad's current
 * state into the previous slot, reads the new one, adds the frame's time to every button that is
 * down, zeroes the others, and counts down any rumble. The queries only compare the two stored
 * states or read the hold times, so asking more often within a frame does not change their
 * answers. XNAInputData names the buttons and axes, and isDown and getValue map them to pad
 * fields.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace XNACommon.XNAInputController
{
    public class XNAInputData
    {
        /// <summary>
        /// Back is the B button, the pad's "back" action; SELECT is the pad's Back (select) button.
        /// </summary>
        public enum InputDataButtons
        {
            A,
            B,
            X,
            Y,
            Start,
            Back,
            SELECT,
            DPadUp,
            DPadDown,
            DPadLeft,
            DPadRight
        }

        public enum InputDataAnalogInputs
        {
            LeftThumbstickX,
            LeftThumbstickY,
            INPUT_RIGHTX,
            RightStickY
        }
    }

    /// <summary>
    /// Reads the four pads once a frame, so a press is seen on exactly one frame however often it
    /// is asked about.
    /// </summary>
    public class InputController
    {
        const int V_MAX_PADS = 4;

        /// <summary>
        /// Indexed by pad number 0 to 3. Before the first Update both arrays hold default states.
        /// </summary>
        GamePadState[] maCurrentState = new GamePadState[V_MAX_PADS];
        GamePadState[] maPreviousState = new GamePadState[V_MAX_PADS];
        /// <summary>
        /// One hold time per pad and button, with columns in enum order, so a button's column is
        /// its enum value cast to int.
        /// </summary>
        float[,] mrHeldTime = new float[V_MAX_PADS, System.Enum.GetValues(typeof(XNAInputData.InputDataButtons)).Length];
        /// <summary>
        /// Seconds of rumble left per pad. Zero or less means no countdown is running.
        /// </summary>
        float[] mrRumbleTimeLeft = new float[V_MAX_PADS];

        public void Update(float lrElapsedSeconds)
        {
            for (int lnPad = 0; lnPad < V_MAX_PADS; lnPad++)
            {
                // The old state must be kept before the new one is read. Reversing these lines
                // would make current and previous equal, and no press would ever be seen.
                maPreviousState[lnPad] = maCurrentState[lnPad];
                maCurrentState[lnPad] = GamePad.GetState((PlayerIndex)lnPad);

                for (int lnButton = 0; lnButton < mrHeldTime.GetLength(1); lnButton++)
                {
                    if (isDown(maCurrentState[lnPad], (XNAInputData.InputDataButtons)lnButton))
                    {
                        mrHeldTime[lnPad, lnButton] += lrElapsedSeconds;
                    }
                    else
                    {
                        // Any frame with the button up restarts the count. For example, 30 frames
                        // held at 1/60 s gives 0.5, and one frame released gives 0.
                        mrHeldTime[lnPad, lnButton] = 0;
                    }
                }

                // The motors are stopped once, on the frame the time runs out, and later frames
                // skip this. A rumble started with zero or negative seconds never counts down, so
                // it runs until the next RumblePad call.
                if (mrRumbleTimeLeft[lnPad] > 0)
                {
                    mrRumbleTimeLeft[lnPad] -= lrElapsedSeconds;
                    if (mrRumbleTimeLeft[lnPad] <= 0)
                    {
                        GamePad.SetVibration((PlayerIndex)lnPad, 0, 0);
                    }
                }
            }
        }

        /// <summary>
        /// True only on the frame the button goes down.
        /// </summary>
        public bool wasButtonPressed(XNAInputData.InputDataButtons lButton, int lnPad)
        {
            return isDown(maCurrentState[lnPad], lButton) && !isDown(maPreviousState[lnPad], lButton);
        }

        /// <summary>
        /// True while the button has been down for at least the given time; 0 means down now.
        /// </summary>
        public bool wasButtonHeld(XNAInputData.InputDataButtons lButton, int lnPad, float lrSeconds)
        {
            // The hold time already includes the current frame. So a button pressed this frame,
            // with 1/60 s frames, passes a 0.01 s test at once, since its time is 0.0167.
            return isDown(maCurrentState[lnPad], lButton) && mrHeldTime[lnPad, (int)lButton] >= lrSeconds;
        }

        /// <summary>
        /// True on the frame the axis passes the threshold, going below a negative one or above a
        /// positive one.
        /// </summary>
        public bool wasAnalogInputPressed(XNAInputData.InputDataAnalogInputs lAxis, int lnPad, float lrThreshold)
        {
            float lrNow = getValue(maCurrentState[lnPad], lAxis);
            float lrBefore = getValue(maPreviousState[lnPad], lAxis);
            // With a threshold of 0.5, a stick moving from 0.3 to 0.7 gives true, and moving on
            // from 0.7 to 0.8 next frame gives false. A threshold of 0 takes the positive branch.
            if (lrThreshold < 0)
            {
                return lrNow < lrThreshold && !(lrBefore < lrThreshold);
            }
            return lrNow > lrThreshold && !(lrBefore > lrThreshold);
        }

        public float getAnalogValue(XNAInputData.InputDataAnalogInputs lAxis, int lnPad)
        {
            return getValue(maCurrentState[lnPad], lAxis);
        }

        /// <summary>
        /// Shakes the pad for the given time; an index that is no pad is ignored.
        /// </summary>
        public void RumblePad(int lnPad, float lrLeftMotor, float lrRightMotor, float lrSeconds)
        {
            // Only this method checks the pad index. The other methods index the four-entry arrays
            // directly and throw on any other number.
            if (lnPad < 0 || lnPad >= V_MAX_PADS)
            {
                return;
            }
            GamePad.SetVibration((PlayerIndex)lnPad, lrLeftMotor, lrRightMotor);
            mrRumbleTimeLeft[lnPad] = lrSeconds;
        }

        private static bool isDown(GamePadState lState, XNAInputData.InputDataButtons lButton)
        {
            switch (lButton)
            {
                case XNAInputData.InputDataButtons.A: return lState.Buttons.A == ButtonState.Pressed;
                case XNAInputData.InputDataButtons.B: return lState.Buttons.B == ButtonState.Pressed;
                case XNAInputData.InputDataButtons.X: return lState.Buttons.X == ButtonState.Pressed;
                case XNAInputData.InputDataButtons.Y: return lState.Buttons.Y == ButtonState.Pressed;
                case XNAInputData.InputDataButtons.Start: return lState.Buttons.Start == ButtonState.Pressed;
                case XNAInputData.InputDataButtons.Back: return lState.Buttons.B == ButtonState.Pressed;
                case XNAInputData.InputDataButtons.SELECT: return lState.Buttons.Back == ButtonState.Pressed;
                case XNAInputData.InputDataButtons.DPadUp: return lState.DPad.Up == ButtonState.Pressed;
                case XNAInputData.InputDataButtons.DPadDown: return lState.DPad.Down == ButtonState.Pressed;
                case XNAInputData.InputDataButtons.DPadLeft: return lState.DPad.Left == ButtonState.Pressed;
                // Only DPadRight reaches this default.
                default: return lState.DPad.Right == ButtonState.Pressed;
            }
        }

        private static float getValue(GamePadState lState, XNAInputData.InputDataAnalogInputs lAxis)
        {
            switch (lAxis)
            {
                case XNAInputData.InputDataAnalogInputs.LeftThumbstickX: return lState.ThumbSticks.Left.X;
                case XNAInputData.InputDataAnalogInputs.LeftThumbstickY: return lState.ThumbSticks.Left.Y;
                case XNAInputData.InputDataAnalogInputs.INPUT_RIGHTX: return lState.ThumbSticks.Right.X;
                // Only RightStickY reaches this default.
                default: return lState.ThumbSticks.Right.Y;
            }
        }
    }
}
