// Stand-in start for machines with no pad: runs the real Game1 as Program.Main does, with four
// virtual pads (Stubs.VirtualGamePads) that take lines typed on standard input, one a frame:
//   press <pad> <button>              press and let go (A B X Y Start Back DPadUp DPadDown ...)
//   hold <pad> <button>               hold a button down
//   release <pad> <button>            let a held button go
//   stick <pad> left|right <x> <y>    set a stick, each axis -1 to 1, y up
// Pads are 0 to 3; button names are MonoGame's Buttons.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using RaldeRex;

namespace Stubs.PadStart
{
    static class Program
    {
        static void Main(string[] args)
        {
            using (Game1 lGame = new Game1())
            {
                VirtualGamePads.Attach(4);
                lGame.Components.Add(new ConsolePads(lGame));
                lGame.Run();
            }
        }
    }

    /// <summary>
    /// Applies one typed line each drawn frame, since SDL hands pad changes on once a drawn
    /// frame; a pressed button is let go on the next.
    /// </summary>
    class ConsolePads : DrawableGameComponent
    {
        ConcurrentQueue<string> maLines = new ConcurrentQueue<string>();
        List<KeyValuePair<int, Buttons>> maPressed = new List<KeyValuePair<int, Buttons>>();

        public ConsolePads(Game lGame) : base(lGame)
        {
            Thread lReader = new Thread(delegate ()
            {
                string lLine;
                while ((lLine = Console.In.ReadLine()) != null)
                {
                    maLines.Enqueue(lLine);
                }
            });
            lReader.IsBackground = true;
            lReader.Start();
        }

        public override void Draw(GameTime gameTime)
        {
            foreach (KeyValuePair<int, Buttons> lPressed in maPressed)
            {
                VirtualGamePads.SetButton(lPressed.Key, lPressed.Value, false);
            }
            maPressed.Clear();

            string lLine;
            if (maLines.TryDequeue(out lLine))
            {
                try
                {
                    Apply(lLine.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
                }
                catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
                {
                    Console.Error.WriteLine("Cannot read \"" + lLine + "\": " + e.Message);
                }
            }
        }

        void Apply(string[] laWords)
        {
            int lnPad = int.Parse(laWords[1]);
            if (lnPad < 0 || lnPad >= VirtualGamePads.Count)
            {
                throw new ArgumentException("no pad " + lnPad);
            }

            switch (laWords[0])
            {
                case "press":
                    Buttons lButton = (Buttons)Enum.Parse(typeof(Buttons), laWords[2], true);
                    VirtualGamePads.SetButton(lnPad, lButton, true);
                    maPressed.Add(new KeyValuePair<int, Buttons>(lnPad, lButton));
                    break;
                case "hold":
                case "release":
                    VirtualGamePads.SetButton(lnPad, (Buttons)Enum.Parse(typeof(Buttons), laWords[2], true), laWords[0] == "hold");
                    break;
                case "stick":
                    Vector2 lValue = new Vector2(float.Parse(laWords[3], CultureInfo.InvariantCulture), float.Parse(laWords[4], CultureInfo.InvariantCulture));
                    VirtualGamePads.SetStick(lnPad, laWords[2] == "left", lValue);
                    break;
                default:
                    throw new ArgumentException("unknown command " + laWords[0]);
            }
        }
    }
}
