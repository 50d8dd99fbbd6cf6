// Stand-in for Xbox 360 pads where none is plugged in: SDL virtual joysticks, attached in this
// process to the SDL that MonoGame loaded, so GamePad reads them as connected pads; and key
// presses queued as SDL events, for Keyboard. Create the Game first (it starts SDL); a change is
// seen once the game's loop has pumped SDL's events.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Stubs
{
    public static class VirtualGamePads
    {
        const string SDL = "libSDL2-2.0.so.0";
        const int SDL_JOYSTICK_TYPE_GAMECONTROLLER = 1;

        [DllImport(SDL)] static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);
        [DllImport(SDL)] static extern IntPtr SDL_JoystickOpen(int deviceIndex);
        [DllImport(SDL)] static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
        [DllImport(SDL)] static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);
        [DllImport(SDL)] static extern int SDL_NumJoysticks();
        [DllImport(SDL)] static extern int SDL_PushEvent(byte[] sdlEvent);

        // SDL's game-controller order: A B X Y BACK GUIDE START LEFTSTICK RIGHTSTICK LEFTSHOULDER
        // RIGHTSHOULDER DPAD_UP DPAD_DOWN DPAD_LEFT DPAD_RIGHT.
        static readonly Dictionary<Buttons, int> sButtonIndex = new Dictionary<Buttons, int>
        {
            { Buttons.A, 0 }, { Buttons.B, 1 }, { Buttons.X, 2 }, { Buttons.Y, 3 }, { Buttons.Back, 4 },
            { Buttons.BigButton, 5 }, { Buttons.Start, 6 }, { Buttons.LeftStick, 7 }, { Buttons.RightStick, 8 },
            { Buttons.LeftShoulder, 9 }, { Buttons.RightShoulder, 10 }, { Buttons.DPadUp, 11 },
            { Buttons.DPadDown, 12 }, { Buttons.DPadLeft, 13 }, { Buttons.DPadRight, 14 }
        };

        static readonly List<IntPtr> sPads = new List<IntPtr>();

        public static int Count
        {
            get { return sPads.Count; }
        }

        /// <summary>Attaches pads until there are lnPads (at most four); they take the next free PlayerIndex.</summary>
        public static void Attach(int lnPads)
        {
            // A new Game restarts SDL, which drops the pads attached before.
            if (SDL_NumJoysticks() < sPads.Count)
            {
                sPads.Clear();
            }
            while (sPads.Count < Math.Min(lnPads, 4))
            {
                int lnDevice = SDL_JoystickAttachVirtual(SDL_JOYSTICK_TYPE_GAMECONTROLLER, 6, 15, 0);
                if (lnDevice < 0)
                {
                    throw new InvalidOperationException("SDL could not attach a virtual pad; create the Game first.");
                }
                sPads.Add(SDL_JoystickOpen(lnDevice));
            }
        }

        /// <summary>Queues a key going down or up, by its SDL keycode.</summary>
        public static void SetKey(int lnSdlKeycode, bool lbDown)
        {
            // SDL_KeyboardEvent: type (SDL_KEYDOWN or SDL_KEYUP), timestamp, window, state, repeat,
            // two padding bytes, then the key's scancode and keycode.
            byte[] laEvent = new byte[56];
            BitConverter.GetBytes(lbDown ? 0x300 : 0x301).CopyTo(laEvent, 0);
            laEvent[12] = (byte)(lbDown ? 1 : 0);
            BitConverter.GetBytes(lnSdlKeycode).CopyTo(laEvent, 20);
            SDL_PushEvent(laEvent);
        }

        public static void SetButton(int lnPad, Buttons lButton, bool lbDown)
        {
            SDL_JoystickSetVirtualButton(sPads[lnPad], sButtonIndex[lButton], (byte)(lbDown ? 1 : 0));
        }

        /// <summary>Sets a stick, each axis -1..1 with Y up as GamePad reports it.</summary>
        public static void SetStick(int lnPad, bool lbLeftStick, Vector2 lValue)
        {
            int lnAxis = lbLeftStick ? 0 : 2;
            SDL_JoystickSetVirtualAxis(sPads[lnPad], lnAxis, (short)(MathHelper.Clamp(lValue.X, -1, 1) * 32767));
            SDL_JoystickSetVirtualAxis(sPads[lnPad], lnAxis + 1, (short)(MathHelper.Clamp(-lValue.Y, -1, 1) * 32767));
        }
    }
}
