// Stand-in for a game pad, for machines that have none and cannot make one for another process.
// It attaches an SDL virtual game controller (15 standard buttons, 6 axes) inside the game's own
// process, through the same SDL library that MonoGame loaded, so GamePad.GetState reads it as a
// connected pad like any real one, from the game's next update on. Create it after the Game (which
// starts SDL) and before Run.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Input
{
    public unsafe class VirtualGamePad
    {
        // SDL_GameControllerButton order.
        static readonly Buttons[] ButtonOrder = { Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.Back, Buttons.BigButton, Buttons.Start,
            Buttons.LeftStick, Buttons.RightStick, Buttons.LeftShoulder, Buttons.RightShoulder, Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight };
        const int AxisLeftX = 0;

        [StructLayout(LayoutKind.Sequential)]
        struct VirtualJoystickDesc
        {
            public ushort Version, Type, Axes, ButtonCount, Hats, VendorId, ProductId, Padding;
            public uint ButtonMask, AxisMask;
            public IntPtr Name, UserData, Update, SetPlayerIndex, Rumble, RumbleTriggers, SetLed, SendEffect;
        }

        static IntPtr Sdl;
        readonly IntPtr Joystick;

        public VirtualGamePad()
        {
            if (Sdl == IntPtr.Zero)
            {
                string path = File.ReadLines("/proc/self/maps").Select(line => line.Split(' ', StringSplitOptions.RemoveEmptyEntries).Last())
                    .FirstOrDefault(file => Path.GetFileName(file).StartsWith("libSDL2"));
                if (path == null) throw new InvalidOperationException("SDL is not loaded: create the Game first.");
                Sdl = NativeLibrary.Load(path);
            }

            var desc = new VirtualJoystickDesc { Version = 1, Type = 1 /* game controller */, Axes = 6, ButtonCount = (ushort)ButtonOrder.Length, Name = Marshal.StringToHGlobalAnsi("Virtual Game Pad") };
            int index = ((delegate* unmanaged[Cdecl]<VirtualJoystickDesc*, int>)Function("SDL_JoystickAttachVirtualEx"))(&desc);
            if (index < 0) throw new InvalidOperationException("SDL could not attach a virtual pad: " + Marshal.PtrToStringAnsi(((delegate* unmanaged[Cdecl]<IntPtr>)Function("SDL_GetError"))()));
            Marshal.FreeHGlobal(desc.Name);
            Joystick = ((delegate* unmanaged[Cdecl]<int, IntPtr>)Function("SDL_JoystickOpen"))(index);
        }

        static IntPtr Function(string name) { return NativeLibrary.GetExport(Sdl, name); }

        public void Press(Buttons button) { SetButton(button, 1); }

        public void Release(Buttons button) { SetButton(button, 0); }

        void SetButton(Buttons button, byte value)
        {
            ((delegate* unmanaged[Cdecl]<IntPtr, int, byte, int>)Function("SDL_JoystickSetVirtualButton"))(Joystick, Array.IndexOf(ButtonOrder, button), value);
            Update();
        }

        /// <summary>Moves the left stick across, from -1 (left) to 1 (right).</summary>
        public void MoveLeftStickX(float x)
        {
            ((delegate* unmanaged[Cdecl]<IntPtr, int, short, int>)Function("SDL_JoystickSetVirtualAxis"))(Joystick, AxisLeftX, (short)(x * short.MaxValue));
            Update();
        }

        /// <summary>SDL takes the new state in at once, not at its next event poll.</summary>
        static void Update() { ((delegate* unmanaged[Cdecl]<void>)Function("SDL_JoystickUpdate"))(); }
    }
}
