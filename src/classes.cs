using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Bed_Time_Nursery_Rhymes
{
    // Scroll class is used for the the scroll section
    class scroll
    {
        public int Card;
        public float Y;
    }
    #region Program

    /// <summary>
    /// The main class.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            // The using block disposes the game and its graphics and content resources once Run
            // returns, even if it throws.
            using (Game1 game = new Game1())
            {
                game.Run();
            }
        }
    }
    #endregion

    // Gallery class holds the zoom values that the game uses
    class gallery
    {
        public int Duration_Max = 50;
        public int Speed_Dpad = 5;
        public int Speed_LS = 10;
        public bool A_Pressed;
        public bool Is_Zoomed;
        public int Move_Speed;
        /// <summary>
        /// The upper bound that Zoom_Timer is compared against.
        /// </summary>
        public float Zoom_Timer_Max = 20.0f;
        public int Image;
        public int Move_Duration;
        public int Move_Amount;
        public float Zoom_Timer;
      
        public float Scale;
        public float Width;


    }

    // Error class holds the details of an error message box
    class error
    {
        /// <summary>
        /// The player the message box is shown to.
        /// </summary>
        public Microsoft.Xna.Framework.PlayerIndex Player;
        
        public bool Requested;
        public bool Show;
        /// <summary>
        /// Holds the handle from an asynchronous Guide message box call; it must be kept until that
        /// call is ended to read the chosen button.
        /// </summary>
        public IAsyncResult Result;

        public string Title;
        public string Text;

        /// <summary>
        /// The button captions shown in the message box, in display order.
        /// </summary>
        public List<String> Buttons;

        public Microsoft.Xna.Framework.GamerServices.MessageBoxIcon Alert;
    }
}
