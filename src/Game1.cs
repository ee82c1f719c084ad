/*
 * Runs a nursery-rhyme picture viewer on XNA as a frame-driven state machine: a loading screen,
 * then a title menu, then either a narrated slide show in random order or a browsable gallery,
 * with background music playing throughout. Update reads one gamepad into Control and calls the
 * current screen's logic, which changes shared fields such as Gallery, Show, Scroll and the button
 * latches; Draw renders from the same fields. Every screen change goes through FadeTo and
 * FadeScreen: the screen fades to black, State switches and that screen's Init method runs, then
 * the screen fades back in, and input is ignored until the fade ends. Narration and music are XACT
 * cues from one sound bank, and the Music category is turned down while narration plays. Trial
 * mode locks gallery browsing and offers the marketplace, and a queued message box pauses the game
 * logic while it is open.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Bed_Time_Nursery_Rhymes
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        /// <summary>
        /// Gamepad state read once per frame by Input and then read by Title, Gallery_Nav and
        /// Slide_Show_Nav. While PRESS START is showing it ends up holding the last of the four
        /// pads polled; after that it holds only Primary_Pad.
        /// </summary>
        GamePadState Control;

        /// <summary>
        /// Pending message-box request. While its Show flag is set, Update runs only Error_Show
        /// plus music and audio, so every screen's logic is paused until the box is closed.
        /// </summary>
        error Error = new error();

        /// <summary>
        /// Load is the starting state. Title, Gallery and Slide_Show are entered only when
        /// FadeScreen copies TargetState into State at full black.
        /// </summary>
        enum state
        {
            Title = 0,
            Slide_Show = 1,
            Gallery = 2,
            Load = 3
        }

        state State = state.Load;
        /// <summary>
        /// Screen to switch to once the fade-out reaches full black; written by FadeTo and read by
        /// FadeScreen.
        /// </summary>
        state TargetState;
        SpriteFont Font;
        AudioCategory VolumeMusic;
        AudioEngine MyAudioEngine;
        WaveBank MyWaveBank;
        SoundBank MySoundBank;
        /// <summary>
        /// Music holds the current background track and VO the current narration cue. Several
        /// methods test VO.IsPlaying, and VO is replaced with a fresh cue after each stop so those
        /// tests keep reading a cue that is not running.
        /// </summary>
        Cue Music;
        Cue VO;

        /// <summary>
        /// Cue names that Create_Playlist shuffles into Playlist; Track is the index of the
        /// Playlist entry that Play_Music will start next.
        /// </summary>
        string[] Tracks = new string[] { "track0", "track1", "track2" };
        int Track;
        List<string> Playlist;

        /// <summary>
        /// Edge latches: each one is set when its button is acted on and cleared only when the
        /// button is seen released, so holding a button triggers its action once. Back_Pressed and
        /// B_Pressed are shared by more than one screen.
        /// </summary>
        bool Back_Pressed;
        bool A_Pressed;
        bool B_Pressed;
        bool Dpad_Pressed;
        bool LB_Pressed;
        /// <summary>
        /// Index 0 to 3 of the pad that pressed Start; from then on only this pad is read.
        /// </summary>
        int Primary_Pad;

        /// <summary>
        /// True while the title shows PRESS START and all four pads are polled; false once the menu
        /// is open.
        /// </summary>
        bool Press_Start = true;
        bool Music_Is_On = true;

        /// <summary>
        /// Fade is the alpha (0 to 255) of the black overlay. FadeTarget is 255 while fading out
        /// toward a screen change and 0 otherwise, and only when both are zero does Update process
        /// input.
        /// </summary>
        int Fade;
        int FadeTarget;

        /// <summary>
        /// Phase fed to Math.Sin to pulse the PRESS START text.
        /// </summary>
        float Pulse;

        /// <summary>
        /// Number of Update calls to wait before the blocking texture load, so the LOADING text
        /// gets drawn before the game stalls on loading.
        /// </summary>
        int Load_Wait = 3;

        /// <summary>
        /// Index i pairs a background with its text overlay, and the same i selects Titles[i] and
        /// the narration cue "Nursery Rhymes_" + (i + 1); both arrays hold thirty entries, matching
        /// the thirty titles.
        /// </summary>
        Texture2D[] images = new Texture2D[30];
        Texture2D[] text = new Texture2D[30];

        Texture2D image_control_dpad;
        Texture2D image_control_ls;
        Texture2D image_control_a;
        Texture2D image_control_b;
        Texture2D image_control_x;
        Texture2D image_control_y;
        Texture2D image_control_back;
        Texture2D image_control_lb;
        Texture2D image_title;
        Texture2D image_box;
        Texture2D image_arrow;
        Texture2D image_gallery_controls;
        Texture2D image_lock;
        Texture2D image_show_bar;
        Texture2D image_gallery_back;

        /// <summary>
        /// Twenty card textures cycled by the scrolling card strip in Scroll_Move and Scroll_Draw.
        /// </summary>
        Texture2D[] cards = new Texture2D[20];

        string[] Titles = new string[] { "Star Light, Star Bright",
                                         "She Sells Sea Shells",
                                         "The Old Man",
                                         "There Was an Old Woman Who Lived In a Shoe",
                                         "Thirty Days Hath September",
                                         "The Clock",
                                         "Tweedle-Dum and Tweedle-Dee",
                                         "The Herald's Song",
                                         "Fiddle Dee Dee",
                                         "For Every Evil",
                                         "Cross-Patch",
                                         "Curly Locks, Curly Locks",
                                         "Baby Dolly",
                                         "Jack and Jill",
                                         "Red Sky at Night",
                                         "Robin Hood and Little John",
                                         "Humpty Dumpty",
                                         "Hey Diddle Diddle",
                                         "Itsy Bitsy Spider",
                                         "It's Raining, It's Pouring",
                                         "Little Miss Muffet",
                                         "Little Boy Blue",
                                         "Mary Had a Little Lamb",
                                         "Mary, Mary, Quite Contrary",
                                         "One Two Buckle My Shoe",
                                         "Old King Cole",
                                         "Patty Cake",
                                         "This Little Piggy",
                                         "An Apple a Day",
                                         "Autumn Is Here" };

        /// <summary>
        /// Vertical offset and first card of the scrolling card strip, shared by the zoomed gallery
        /// and the slide show.
        /// </summary>
        scroll Scroll = new scroll();

        /// <summary>
        /// Carousel state: selected image, step animation, zoom timer and thumbnail layout.
        /// </summary>
        gallery Gallery = new gallery();

        /// <summary>
        /// Slide-show state: shuffled frame order, current and next frame, crossfade progress and
        /// control-bar position.
        /// </summary>
        slide_show Show = new slide_show();

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);

            // Change Target Resolution
            graphics.PreferredBackBufferWidth = 1280;
            // Every hard-coded coordinate in the draw methods assumes this 1280x720 back buffer:
            // the centre at 640,360, 64-pixel side margins and 36-pixel top and bottom margins.
            graphics.PreferredBackBufferHeight = 720; // STANDARD 16:9
            Content.RootDirectory = "Content";

            // Add GamerServices component
            Components.Add(new GamerServicesComponent(this));
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            // XACT global settings, wave bank and sound bank; every cue name used below is looked
            // up in this sound bank.
            MyAudioEngine = new AudioEngine("Content\\audio.xgs");
            MyWaveBank = new WaveBank(MyAudioEngine, "Content\\Wave Bank.xwb");
            MySoundBank = new SoundBank(MyAudioEngine, "Content\\Sound Bank.xsb");

            // The Music category is set to 1 on the title screen and to 0.25 while narration
            // plays, so the music ducks under the voice.
            VolumeMusic = MyAudioEngine.GetCategory("Music");

            // Both cues are created here but not played, so IsPlaying can be read before anything
            // has started; on its first call Play_Music replaces Music with a playlist cue.
            Music = MySoundBank.GetCue(Tracks[0]);
            VO = MySoundBank.GetCue("Nursery Rhymes_1");

            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);

            // Only the font loads here, because the LOADING screen needs it; the textures load in
            // Load once the state machine is running.
            Font = this.Content.Load<SpriteFont>("Arial Narrow");
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // Opens a queued message box or polls it for completion.
            if (Error.Show) Error_Show();

            // The game logic waits while the message box or the system Guide is on screen.
            if (!Error.Show && !Guide.IsVisible)
            {
                // The logic also waits out any fade, so a button held during a transition does
                // nothing until Fade and FadeTarget are both back at zero.
                if (Fade == 0 && FadeTarget == 0)
                {
                    Input();

                    if (State == state.Load) Load();
                    else if (State == state.Title) Title();
                    else if (State == state.Gallery) Gallery_Nav();
                    else if (State == state.Slide_Show)
                    {
                        // Nav runs before Move, so a speed or bar change takes effect in the same
                        // frame.
                        Slide_Show_Nav();
                        Slide_Show_Move();
                    }
                }
            }

            // Runs even during fades, message boxes and the Guide, so the playlist keeps
            // advancing. It waits for Load to finish because Playlist is only created by
            // Init_Title, which runs when State first becomes Title.
            if (State != state.Load) Play_Music();

            // XACT cues only advance while the audio engine is updated each frame.
            MyAudioEngine.Update();

            base.Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.White);

            spriteBatch.Begin();

            // Centred text: the origin is half the string's width and half the height of "0", a
            // measure used throughout to centre text vertically on a point.
            if (State == state.Load) spriteBatch.DrawString(Font, "LOADING", new Vector2(640f, 360f), Color.Black, 0f, new Vector2(Font.MeasureString("LOADING").X / 2, Font.MeasureString("0").Y / 2), 1f, SpriteEffects.None, 0f);
            else if (State == state.Title)
            {
                spriteBatch.Draw(image_title, Vector2.Zero, Color.White);

                // The scale 1 + sin(Pulse) / 20 swings between 0.95 and 1.05 as Pulse advances in
                // Title.
                if (Press_Start) spriteBatch.DrawString(Font, "PRESS START", new Vector2(853f, 565f), Color.Black, 0f, new Vector2(Font.MeasureString("PRESS START").X / 2, Font.MeasureString("0").Y / 2), 1f + (float)Math.Sin(Pulse) / 20, SpriteEffects.None, 0f);
                else Draw_Main_Menu();

                spriteBatch.Draw(image_control_back, new Vector2(64, 36 + image_control_back.Height / 2), null, Color.White, 0f, new Vector2(0, image_control_back.Height / 2), 1f, SpriteEffects.None, 0f);

                // The label matches what Back does: on PRESS START, Input exits the game; in the
                // menu, Title returns to PRESS START.
                if (Press_Start) spriteBatch.DrawString(Font, "EXIT", new Vector2(64 + image_control_back.Width + 5, 36 + image_control_back.Height / 2), Color.Black, 0f, new Vector2(0, Font.MeasureString("0").Y / 2), .7f, SpriteEffects.None, 0f);
                else spriteBatch.DrawString(Font, "BACK", new Vector2(64 + image_control_back.Width + 5, 36 + image_control_back.Height / 2), Color.Black, 0f, new Vector2(0, Font.MeasureString("0").Y / 2), .7f, SpriteEffects.None, 0f);
            }
            else if (State == state.Gallery) Gallery_Draw();
            else if (State == state.Slide_Show) Slide_Show_Draw();

            // FadeScreen is called from Draw, so the fade step, the state switch and the new
            // screen's Init all happen during drawing, once per drawn frame. The overlay is drawn
            // last so it covers the whole screen.
            FadeScreen();
            // The box texture is tinted black, with Fade used as its alpha.
            if (Fade > 0) spriteBatch.Draw(image_box, new Rectangle(0, 0, 1280, 720), new Color(0, 0, 0, Fade));

            spriteBatch.End();

            base.Draw(gameTime);
        }

        /// <summary>
        /// Trace with Load_Wait at 3: the first Update makes it 2, the second 1, and the third 0,
        /// which loads everything. FadeTo then makes FadeTarget non-zero, so Update stops calling
        /// Load, and by the time the fade has finished State is Title.
        /// </summary>
        void Load()
        {
            if (Load_Wait > 0) Load_Wait--;
            if (Load_Wait == 0)
            {
                image_title = this.Content.Load<Texture2D>("title");
                image_box = this.Content.Load<Texture2D>("box");
                image_arrow = this.Content.Load<Texture2D>("arrow");

                image_control_a = this.Content.Load<Texture2D>("control_a");
                image_control_b = this.Content.Load<Texture2D>("control_b");
                image_control_x = this.Content.Load<Texture2D>("control_x");
                image_control_y = this.Content.Load<Texture2D>("control_y");
                image_control_ls = this.Content.Load<Texture2D>("control_ls");
                image_control_back = this.Content.Load<Texture2D>("control_back");
                image_control_dpad = this.Content.Load<Texture2D>("control_dpad");
                image_control_lb = this.Content.Load<Texture2D>("control_lb");

                image_gallery_controls = this.Content.Load<Texture2D>("gallery_controls");
                image_lock = this.Content.Load<Texture2D>("lock");
                image_show_bar = this.Content.Load<Texture2D>("show_bar");
                image_gallery_back = this.Content.Load<Texture2D>("gallery_back");

                // Asset names are 1-based, so images[0] comes from "images/background1" and
                // text[29] from "images/text30".
                for (int i = 0; i < images.Length; i++)
                {
                    images[i] = this.Content.Load<Texture2D>("images/background" + (i + 1));
                }

                for (int i = 0; i < text.Length; i++)
                {
                    text[i] = this.Content.Load<Texture2D>("images/text" + (i + 1));
                }

                for (int i = 0; i < cards.Length; i++)
                {
                    cards[i] = this.Content.Load<Texture2D>("images/card" + (i + 1));
                }

                FadeTo(state.Title);
            }
        }

        void Input()
        {
            // While waiting for Start, every pad can start the game or exit; after that, only
            // Primary_Pad is read.
            if (Press_Start)
            {
                // Back exit
                if (GamePad.GetState(PlayerIndex.One).Buttons.Back != ButtonState.Pressed
                    && GamePad.GetState(PlayerIndex.Two).Buttons.Back != ButtonState.Pressed
                    && GamePad.GetState(PlayerIndex.Three).Buttons.Back != ButtonState.Pressed
                    && GamePad.GetState(PlayerIndex.Four).Buttons.Back != ButtonState.Pressed) Back_Pressed = false;

                // Press 'Start'
                for (int player = 0; player < 4; player++)
                {
                    // Pads are read in index order, so if several press Start in the same frame,
                    // the highest index becomes Primary_Pad.
                    Control = GamePad.GetState((PlayerIndex)player);

                    if (Control.Buttons.Start == ButtonState.Pressed)
                    {
                        Primary_Pad = player;
                        Press_Start = false;

                        MySoundBank.PlayCue("click_press");
                    }

                    // Exiting needs Back_Pressed to be clear. Title sets it when Back returns to
                    // PRESS START, and it is cleared above only once no pad holds Back, so the
                    // same press that left the menu does not also quit.
                    if (Control.Buttons.Back == ButtonState.Pressed
                        && !Back_Pressed) this.Exit();
                }
            }
            else Control = GamePad.GetState((PlayerIndex)Primary_Pad); // in Title
        }

        /// <summary>
        /// Called by FadeScreen on arriving at Title. It restores the music volume that narration
        /// turned down, reshuffles the playlist so each return starts a new order from its first
        /// track, and plays the welcome cue.
        /// </summary>
        private void Init_Title()
        {
            VolumeMusic.SetVolume(1); // your global setting based on game options at init
            Create_Playlist();
            MySoundBank.PlayCue("Nursery Rhymes_Welcome 01");

            State = state.Title;
        }

        void Title()
        {
            if (!Press_Start)
            {
                // A and X have no latch: FadeTo sets FadeTarget, which stops Update calling Title
                // again until the fade has finished.
                if (Control.Buttons.A == ButtonState.Pressed)
                {
                    FadeTo(state.Slide_Show);
                    MySoundBank.PlayCue("click_press");
                }

                if (Control.Buttons.X == ButtonState.Pressed)
                {
                    FadeTo(state.Gallery);
                    MySoundBank.PlayCue("click_press");
                }

                if (Control.Buttons.B == ButtonState.Released) B_Pressed = false;
                if (Control.Buttons.B == ButtonState.Pressed
                    && !B_Pressed)
                {
                    // B only acts in trial mode with the Guide closed. The marketplace needs a
                    // signed-in LIVE profile on the primary pad that is allowed to buy content; if
                    // any check fails, Error_Call queues an explanatory message box instead.
                    if (!Guide.IsVisible && Guide.IsTrialMode)
                    {
                        if (Gamer.SignedInGamers[(PlayerIndex)Primary_Pad] != null
                        && Gamer.SignedInGamers[(PlayerIndex)Primary_Pad].IsSignedInToLive
                        && Gamer.SignedInGamers[(PlayerIndex)Primary_Pad].Privileges.AllowPurchaseContent)
                        {
                            MySoundBank.PlayCue("click_press");
                            Guide.ShowMarketplace((PlayerIndex)Primary_Pad);
                        }
                        else
                        {
                            Error_Call((PlayerIndex)Primary_Pad, "MESSAGE FOR PLAYER " + (Primary_Pad + 1), "A signed in gamer profile is required to unlock the full game.  A LIVE profile is also required.  There are no profiles currently signed in, or the profile is not signed in to LIVE.", new List<string> { "Ok" }, MessageBoxIcon.Alert);
                        }
                    }

                    // The latch is set whether or not anything was shown, so a held B cannot
                    // reopen the box or the marketplace.
                    B_Pressed = true;
                }

                if (Control.Buttons.LeftShoulder == ButtonState.Released) LB_Pressed = false;
                if (Control.Buttons.LeftShoulder == ButtonState.Pressed
                    && !LB_Pressed)
                {
                    // Turning music off stops the current track at once. Turning it on starts
                    // nothing here: because Music is no longer playing, Play_Music starts the next
                    // playlist entry on the next Update.
                    if (Music_Is_On)
                    {
                        Music_Is_On = false;
                        if (Music.IsPlaying) Music.Stop(AudioStopOptions.Immediate);
                    }
                    else Music_Is_On = true;

                    MySoundBank.PlayCue("click_press");
                    LB_Pressed = true;
                }

                if (Control.Buttons.Back == ButtonState.Released) Back_Pressed = false;
                if (Control.Buttons.Back == ButtonState.Pressed
                    && !Back_Pressed)
                {
                    // Back_Pressed stays set after this, so Input does not treat the same held
                    // press as an exit request.
                    Press_Start = true;

                    MySoundBank.PlayCue("click_press");
                    Back_Pressed = true;
                }
            }
            else
            {
                // Pulse advances 0.1 per frame and drops by 360 once it reaches 360; Draw turns it
                // into the text's scale.
                Pulse += 0.1f;
                if (Pulse >= 360f) Pulse -= 360f;
            }

        }

        /// <summary>
        /// With thirty images: Image starts at 15, Width is 1152 / 30 = 38 pixels per thumbnail
        /// (integer division), and Scale is 38 / 1280, about 0.0297, which shrinks a full-screen
        /// image to one thumbnail slot.
        /// </summary>
        void Gallery_Init()
        {
            Gallery.Image = images.Length / 2;
            Gallery.Width = 1152 / images.Length;
            Gallery.Scale = Gallery.Width / 1280f;

            MySoundBank.PlayCue("Nursery Rhymes_Select 01");
        }

        /// <summary>
        /// Runs in three parts each frame: it advances any carousel step in progress, handles
        /// navigation, purchase and Back while no zoom is showing, and toggles and animates the
        /// zoom with its narration.
        /// </summary>
        void Gallery_Nav()
        {
            // In each frame of a step, Move_Duration drops by |Move_Speed| and Move_Amount grows
            // by Move_Speed, so over a full step Move_Amount travels Duration_Max pixels, which is
            // the carousel spacing in Gallery_Draw. Image changes only when Move_Duration lands
            // exactly on zero, so Duration_Max needs to be a multiple of both speeds for a step to
            // finish.
            if (Gallery.Move_Duration > 0)
            {
                Gallery.Move_Duration -= Math.Abs(Gallery.Move_Speed);
                Gallery.Move_Amount += Gallery.Move_Speed;

                if (Gallery.Move_Duration == 0)
                {
                    // A negative speed (Right or stick right) slides the strip left, bringing in
                    // the next image. Indexes wrap, 29 to 0 and 0 to 29.
                    if (Gallery.Move_Speed < 0)
                    {
                        Gallery.Image += 1;
                        if (Gallery.Image > images.Length - 1) Gallery.Image = 0;
                    }
                    else
                    {
                        Gallery.Image -= 1;
                        if (Gallery.Image < 0) Gallery.Image = images.Length - 1;
                    }

                    Gallery.Move_Amount = 0;
                }
            }
            else Gallery.Move_Amount = 0;

            // Navigation, purchase and Back only work once the zoom timer is fully back at zero.
            if (Gallery.Zoom_Timer == 0)
            {
                // In trial mode the carousel is locked; only B (purchase) and Back respond.
                if (!Guide.IsTrialMode)
                {
                    // A new step starts only after the previous one has finished, with no latch,
                    // so holding a direction keeps stepping one image after another. Left gives a
                    // positive speed, which brings in the previous image.
                    if (Control.DPad.Left == ButtonState.Pressed && Gallery.Move_Duration == 0)
                    {
                        Gallery.Move_Duration = Gallery.Duration_Max;
                        Gallery.Move_Speed = Gallery.Speed_Dpad;
                        Gallery.Move_Amount = 0;

                        MySoundBank.PlayCue("click_nav");
                    }

                    if (Control.DPad.Right == ButtonState.Pressed && Gallery.Move_Duration == 0)
                    {
                        Gallery.Move_Duration = Gallery.Duration_Max;
                        Gallery.Move_Speed = -Gallery.Speed_Dpad;
                        Gallery.Move_Amount = 0;

                        MySoundBank.PlayCue("click_nav");
                    }
                    // Any non-zero stick X starts a step, using the stick speed instead of the
                    // d-pad speed.
                    if (Control.ThumbSticks.Left.X != 0 && Gallery.Move_Duration == 0)
                    {
                        if (Control.ThumbSticks.Left.X < 0)
                        {
                            Gallery.Move_Duration = Gallery.Duration_Max;
                            Gallery.Move_Speed = Gallery.Speed_LS;
                            Gallery.Move_Amount = 0;

                            MySoundBank.PlayCue("click_nav");
                        }

                        if (Control.ThumbSticks.Left.X > 0)
                        {
                            Gallery.Move_Duration = Gallery.Duration_Max;
                            Gallery.Move_Speed = -Gallery.Speed_LS;
                            Gallery.Move_Amount = 0;

                            MySoundBank.PlayCue("click_nav");
                        }
                    }
                }

                // Here B only opens the marketplace; when the profile checks fail, nothing is
                // shown.
                if (Control.Buttons.B == ButtonState.Pressed
                    && !Guide.IsVisible)
                {
                    if (Guide.IsTrialMode)
                    {
                        if (Gamer.SignedInGamers[(PlayerIndex)Primary_Pad] != null
                        && Gamer.SignedInGamers[(PlayerIndex)Primary_Pad].IsSignedInToLive
                        && Gamer.SignedInGamers[(PlayerIndex)Primary_Pad].Privileges.AllowPurchaseContent)
                        {
                            MySoundBank.PlayCue("click_press");
                            Guide.ShowMarketplace((PlayerIndex)Primary_Pad);
                        }
                    }
                }

                if (Control.Buttons.Back == ButtonState.Released) Back_Pressed = false;
                if (Control.Buttons.Back == ButtonState.Pressed
                    && !Back_Pressed)
                {
                    // Narration is stopped and replaced with a fresh cue; the music volume comes
                    // back when Init_Title runs at the end of the fade.
                    if (VO.IsPlaying)
                    {
                        VO.Stop(AudioStopOptions.Immediate);
                        VO = MySoundBank.GetCue("Nursery Rhymes_1");
                    }

                    FadeTo(state.Title);
                    MySoundBank.PlayCue("click_press");
                    Back_Pressed = true;
                }
            }

            // The zoom can only be toggled between carousel steps.
            if (Gallery.Move_Duration == 0)
            {
                if (Control.Buttons.A == ButtonState.Released) Gallery.A_Pressed = false;
                if (Control.Buttons.A == ButtonState.Pressed
                    && !Gallery.A_Pressed)
                {
                    // Zooming in restarts the timer from zero; the counting happens below.
                    if (!Gallery.Is_Zoomed)
                    {
                        Gallery.Is_Zoomed = true;
                        Gallery.Zoom_Timer = 0;
                    }
                    else
                    {
                        // Zooming out restores the music volume and stops the narration, and the
                        // timer then counts back down to zero below.
                        VolumeMusic.SetVolume(1); // VOLUME RETURN TO SETTING
                        if (VO.IsPlaying)
                        {
                            VO.Stop(AudioStopOptions.Immediate);
                            VO = MySoundBank.GetCue("Nursery Rhymes_1");
                        }
                        Gallery.Is_Zoomed = false;
                    }

                    MySoundBank.PlayCue("click_press");
                    Gallery.A_Pressed = true;
                }
            }

            if (Gallery.Is_Zoomed)
            {
                // The timer climbs to Zoom_Timer_Max and stops there. Narration starts on the
                // frame it reaches Zoom_Timer_Max - 1, which happens once per zoom-in; for
                // example, Image 4 plays "Nursery Rhymes_5".
                if (Gallery.Zoom_Timer < Gallery.Zoom_Timer_Max) Gallery.Zoom_Timer++;

                if (Gallery.Zoom_Timer == Gallery.Zoom_Timer_Max - 1)
                {
                    VolumeMusic.SetVolume(.25f); // VOLUME FADE
                    VO = MySoundBank.GetCue("Nursery Rhymes_" + (Gallery.Image + 1));
                    VO.Play();
                }
            }
            else
            {
                if (Gallery.Zoom_Timer > 0) Gallery.Zoom_Timer--;
            }

            // Cards scroll only while the zoom is complete.
            if (Gallery.Zoom_Timer == Gallery.Zoom_Timer_Max) Scroll_Move();
        }

        /// <summary>
        /// Draws in layers, back to front: background, carousel, the selected image on top, the
        /// thumbnail strip with its arrow, the control hints, the title bar, the zoomed image and,
        /// once the zoom is complete, the card strip.
        /// </summary>
        void Gallery_Draw()
        {
            spriteBatch.Draw(image_gallery_back, Vector2.Zero, Color.White);

            // Each image sits at x = 640 + (i - Image) * Duration_Max + Move_Amount, so neighbours
            // are Duration_Max apart. Its scale is 0.25 - 0.0001 * its distance from the centre,
            // so an image 200 pixels out draws at 0.23.
            for (int i = 0; i < images.Length; i++)
            {
                if (Gallery.Move_Duration > 0)
                {
                    // During a step, t = Move_Duration / Duration_Max runs from 1 to 0. The
                    // current image shrinks from 0.3 to its distance scale, while the neighbour
                    // sliding in toward the centre grows from its distance scale to 0.3.
                    if (i == Gallery.Image)
                    {
                        spriteBatch.Draw(images[i], new Vector2(640 + i * Gallery.Duration_Max - Gallery.Image * Gallery.Duration_Max + Gallery.Move_Amount, 360), null, Color.White, 0f, new Vector2(images[i].Width / 2, images[i].Height / 2), MathHelper.Lerp((.25f - .0001f * Math.Abs(640 + i * Gallery.Duration_Max - Gallery.Image * Gallery.Duration_Max + Gallery.Move_Amount - 640)), .3f, Gallery.Move_Duration / (float)Gallery.Duration_Max), SpriteEffects.None, 0f);
                        spriteBatch.Draw(text[i], new Vector2(640 + i * Gallery.Duration_Max - Gallery.Image * Gallery.Duration_Max + Gallery.Move_Amount, 360), null, Color.White, 0f, new Vector2(images[i].Width / 2, images[i].Height / 2), MathHelper.Lerp((.25f - .0001f * Math.Abs(640 + i * Gallery.Duration_Max - Gallery.Image * Gallery.Duration_Max + Gallery.Move_Amount - 640)), .3f, Gallery.Move_Duration / (float)Gallery.Duration_Max), SpriteEffects.None, 0f);
                    }
                    else if (Gallery.Move_Amount < 0 && i == Gallery.Image + 1)
                    {
                        spriteBatch.Draw(images[i], new Vector2(640 + i * Gallery.Duration_Max - Gallery.Image * Gallery.Duration_Max + Gallery.Move_Amount, 360), null, Color.White, 0f, new Vector2(images[i].Width / 2, images[i].Height / 2), MathHelper.Lerp(.3f, (.25f - .0001f * Math.Abs(640 + i * Gallery.Duration_Max - Gallery.Image * Gallery.Duration_Max + Gallery.Move_Amount - 640)), Gallery.Move_Duration / (float)Gallery.Duration_Max), SpriteEffects.None, 0f);
                        spriteBatch.Draw(text[i], new Vector2(640 + i * Gallery.Duration_Max - Gallery.Image * Gallery.Duration_Max + Gallery.Move_Amount, 360), null, Color.White, 0f, new Vector2(images[i].Width / 2, images[i].Height / 2), MathHelper.Lerp(.3f, (.25f - .0001f * Math.Abs(640 + i * Gallery.Duration_Max - Gallery.Image * Gallery.Duration_Max + Gallery.Move_Amount - 640)), Gallery.Move_Duration / (float)Gallery.Duration_Max), SpriteEffects.None, 0f);
                    }
                    else if (Gallery.Move_Amount > 0 && i == Gallery.Image - 1)
                    {
                        spriteBatch.Draw(images[i], new Vector2(640 + i * Gallery.Duration_Max - Gallery.Image * Gallery.Duration_Max + Gallery.Move_Amount, 360), null, Color.White, 0f, new Vector2(images[i].Width / 2, images[i].Height / 2), MathHelper.Lerp(.3f, (.25f - .0001f * Math.Abs(640 + i * Gallery.Duration_Max - Gallery.Image * Gallery.Duration_Max + Gallery.Move_Amount - 640)), Gallery.Move_Duration / (float)Gallery.Duration_Max), SpriteEffects.None, 0f);
                        spriteBatch.Draw(text[i], new Vector2(640 + i * Gallery.Duration_Max - Gallery.Image * Gallery.Duration_Max + Gallery.Move_Amount, 360), null, Color.White, 0f, new Vector2(images[i].Width / 2, images[i].Height / 2), MathHelper.Lerp(.3f, (.25f - .0001f * Math.Abs(640 + i * Gallery.Duration_Max - Gallery.Image * Gallery.Duration_Max + Gallery.Move_Amount - 640)), Gallery.Move_Duration / (float)Gallery.Duration_Max), SpriteEffects.None, 0f);
                    }
                    else
                    {
                        spriteBatch.Draw(images[i], new Vector2(640 + i * Gallery.Duration_Max - Gallery.Image * Gallery.Duration_Max + Gallery.Move_Amount, 360), null, Color.White, 0f, new Vector2(images[i].Width / 2, images[i].Height / 2), (.25f - .0001f * Math.Abs(640 + i * Gallery.Duration_Max - Gallery.Image * Gallery.Duration_Max + Gallery.Move_Amount - 640)), SpriteEffects.None, 0f);
                        spriteBatch.Draw(text[i], new Vector2(640 + i * Gallery.Duration_Max - Gallery.Image * Gallery.Duration_Max + Gallery.Move_Amount, 360), null, Color.White, 0f, new Vector2(images[i].Width / 2, images[i].Height / 2), (.25f - .0001f * Math.Abs(640 + i * Gallery.Duration_Max - Gallery.Image * Gallery.Duration_Max + Gallery.Move_Amount - 640)), SpriteEffects.None, 0f);
                    }
                }
                else
                {
                    spriteBatch.Draw(images[i], new Vector2(640 + i * Gallery.Duration_Max - Gallery.Image * Gallery.Duration_Max + Gallery.Move_Amount, 360), null, Color.White, 0f, new Vector2(images[i].Width / 2, images[i].Height / 2), (.25f - .0001f * Math.Abs(640 + i * Gallery.Duration_Max - Gallery.Image * Gallery.Duration_Max + Gallery.Move_Amount - 640)), SpriteEffects.None, 0f);
                    spriteBatch.Draw(text[i], new Vector2(640 + i * Gallery.Duration_Max - Gallery.Image * Gallery.Duration_Max + Gallery.Move_Amount, 360), null, Color.White, 0f, new Vector2(images[i].Width / 2, images[i].Height / 2), (.25f - .0001f * Math.Abs(640 + i * Gallery.Duration_Max - Gallery.Image * Gallery.Duration_Max + Gallery.Move_Amount - 640)), SpriteEffects.None, 0f);
                }
            }
            // When idle, the selected image is drawn again at the centre at 0.3, on top of its
            // neighbours.
            if (Gallery.Move_Duration == 0)
            {
                spriteBatch.Draw(images[Gallery.Image], new Vector2(640, 360), null, Color.White, 0f, new Vector2(images[Gallery.Image].Width / 2, images[Gallery.Image].Height / 2), .3f, SpriteEffects.None, 0f);
                spriteBatch.Draw(text[Gallery.Image], new Vector2(640, 360), null, Color.White, 0f, new Vector2(images[Gallery.Image].Width / 2, images[Gallery.Image].Height / 2), .3f, SpriteEffects.None, 0f);
            }
            else
            {
                // During a step, the incoming image is drawn again on top, so it overlaps the
                // outgoing one.
                int Image;

                if (Gallery.Move_Speed < 0) Image = Gallery.Image + 1;
                else Image = Gallery.Image - 1;

                // Placed by its side of the centre before the wrap, so a wrapped image slides in too.
                int Place = Image;

                // Example: Image 29 moving right (speed below zero) gives Image 30 and Place 30,
                // then Image wraps to 0. Texture 0 is drawn at 640 + Duration_Max + Move_Amount,
                // just right of the centre, although the loop above places index 0 at the far
                // left.
                if (Image < 0) Image = images.Length - 1;
                if (Image > images.Length - 1) Image = 0;

                spriteBatch.Draw(images[Image], new Vector2(640 + Place * Gallery.Duration_Max - Gallery.Image * Gallery.Duration_Max + Gallery.Move_Amount, 360), null, Color.White, 0f, new Vector2(images[Image].Width / 2, images[Image].Height / 2), MathHelper.Lerp(.3f, .25f - .0001f * Math.Abs(640 + Place * Gallery.Duration_Max - Gallery.Image * Gallery.Duration_Max + Gallery.Move_Amount - 640), Gallery.Move_Duration / (float)Gallery.Duration_Max), SpriteEffects.None, 0f);
                spriteBatch.Draw(text[Image], new Vector2(640 + Place * Gallery.Duration_Max - Gallery.Image * Gallery.Duration_Max + Gallery.Move_Amount, 360), null, Color.White, 0f, new Vector2(images[Image].Width / 2, images[Image].Height / 2), MathHelper.Lerp(.3f, .25f - .0001f * Math.Abs(640 + Place * Gallery.Duration_Max - Gallery.Image * Gallery.Duration_Max + Gallery.Move_Amount - 640), Gallery.Move_Duration / (float)Gallery.Duration_Max), SpriteEffects.None, 0f);
            }

            // Thumbnails are left-aligned from x = 64, each Gallery.Width apart (38 pixels with
            // thirty images), and vertically centred on y = 500.
            for (int i = 0; i < images.Length; i++)
            {
                spriteBatch.Draw(images[i], new Vector2(64 + i * Gallery.Width, 500), null, Color.White, 0f, new Vector2(0, images[i].Height / 2), Gallery.Scale, SpriteEffects.None, 0f);
            }

            // The arrow's top is centred under the selected thumbnail: x adds half a scaled
            // thumbnail width, and y adds half a scaled height to reach the thumbnail's bottom
            // edge. Both use images[0]'s size for every thumbnail.
            spriteBatch.Draw(image_arrow, new Vector2(64 + (images[0].Width / 2 * Gallery.Scale) + Gallery.Image * Gallery.Width, 500 + (images[0].Height / 2 * Gallery.Scale)), null, Color.LightGreen, 0f, new Vector2(image_arrow.Width / 2, 0), 1, SpriteEffects.None, 0f);

            // Trial mode swaps the control hints for a lock image and an unlock prompt beside the
            // B icon.
            if (!Guide.IsTrialMode) spriteBatch.Draw(image_gallery_controls, new Vector2(640, 684 - image_gallery_controls.Height), null, Color.White, 0f, new Vector2(image_gallery_controls.Width / 2, 0), 1f, SpriteEffects.None, 0f);
            else
            {
                spriteBatch.Draw(image_lock, new Vector2(640, 684 - image_gallery_controls.Height), null, Color.White, 0f, new Vector2(image_lock.Width / 2, 0), 1f, SpriteEffects.None, 0f);
                spriteBatch.Draw(image_control_b, new Vector2(1216 - image_control_b.Width, 684 - image_control_b.Height / 2), null, Color.White, 0f, new Vector2(0, image_control_b.Height / 2), 1f, SpriteEffects.None, 0f);
                spriteBatch.DrawString(Font, "Unlock to Browse Gallery", new Vector2(1216 - image_control_b.Width - Font.MeasureString("Unlock to Browse Gallery").X - 5, 684 - image_control_b.Height / 2), Color.Black, 0f, new Vector2(0, Font.MeasureString("0").Y / 2), 1f, SpriteEffects.None, 0f);
            }
            spriteBatch.Draw(image_control_back, new Vector2(64, 684 - image_control_back.Height / 2), null, Color.White, 0f, new Vector2(0, image_control_back.Height / 2), 1f, SpriteEffects.None, 0f);
            spriteBatch.DrawString(Font, "BACK", new Vector2(64 + image_control_back.Width + 5, 684 - image_control_back.Height / 2), Color.Black, 0f, new Vector2(0, Font.MeasureString("0").Y / 2), .7f, SpriteEffects.None, 0f);

            // The title bar at the top names the selected image from Titles, using the same index
            // as the textures.
            spriteBatch.Draw(image_show_bar, new Vector2(640, 36 + image_show_bar.Height / 2), null, Color.White, 0f, new Vector2(image_show_bar.Width / 2, image_show_bar.Height / 2), 1f, SpriteEffects.None, 0f);
            spriteBatch.DrawString(Font, Titles[Gallery.Image], new Vector2(640, 36 + image_show_bar.Height / 2), Color.Black, 0f, new Vector2(Font.MeasureString(Titles[Gallery.Image]).X / 2, Font.MeasureString("0").Y / 2), 1f, SpriteEffects.None, 0f);

            // The zoomed copy is drawn above everything drawn before it, with its scale a Lerp
            // from 0.3 to full size driven by Zoom_Timer / Zoom_Timer_Max.
            if (Gallery.Zoom_Timer > 0)
            {
                spriteBatch.Draw(images[Gallery.Image], new Vector2(640, 360), null, Color.White, 0f, new Vector2(images[Gallery.Image].Width / 2, images[Gallery.Image].Height / 2), MathHelper.Lerp(.3f, 1f, Gallery.Zoom_Timer / Gallery.Zoom_Timer_Max), SpriteEffects.None, 0f);
                spriteBatch.Draw(text[Gallery.Image], new Vector2(640, 360), null, Color.White, 0f, new Vector2(images[Gallery.Image].Width / 2, images[Gallery.Image].Height / 2), MathHelper.Lerp(.3f, 1f, Gallery.Zoom_Timer / Gallery.Zoom_Timer_Max), SpriteEffects.None, 0f);
            }

            // The cards appear only at full zoom, matching the condition under which Gallery_Nav
            // scrolls them.
            if (Gallery.Zoom_Timer == Gallery.Zoom_Timer_Max)
            {
                Scroll_Draw();
            }
        }

        /// <summary>
        /// Called by FadeScreen on entering the slide show. It builds a random order of all image
        /// indexes, resets the frame and bar state, turns the music down and starts narration for
        /// the first frame.
        /// </summary>
        void Slide_Show_Init()
        {
            List<int> Frames = new List<int>();

            for (int i = 0; i < images.Length; i++)
            {
                Frames.Add(i);
            }

            Show.Frames = new List<int>();

            for (int i = 0; i < images.Length; i++)
            {
                // Each pick comes from the indexes still left and is removed, so no index is added
                // twice and Show.Frames ends as an ordering of 0 to 29.
                int pick = MyMath.GetRandomInteger(0, Frames.Count - 1);

                Show.Frames.Add(Frames[pick]);
                Frames.RemoveAt(pick);
            }


            Show.Counter = 0;

            Show.Transition = 0;
            Show.Current_Frame = 0;
            Show.Next_Frame = 1;

            // Starting Speed; Slide_Show_Nav moves it in steps of 60 within 60 to 1200.
            Show.Speed = 300;

            Show.Show_Bar = true;
            // The bar's resting centre line: 684 minus half the d-pad icon's height, the same
            // value Slide_Show_Nav uses as Target_Y when the bar is shown.
            Show.Y = 684 - image_control_dpad.Height / 2;
            Show.Target_Y = Show.Y;

            // Only the strip's offset is reset; Scroll.Card carries on from where the strip last
            // stopped.
            Scroll.Y = 0;

            // For example, if Frames[0] is 7, this plays "Nursery Rhymes_8".
            VolumeMusic.SetVolume(.25f); // VOLUME FADE
            VO = MySoundBank.GetCue("Nursery Rhymes_" + (Show.Frames[Show.Current_Frame] + 1));
            VO.Play();
        }

        void Slide_Show_Move()
        {
            // Transition counts up only while no narration is playing. At Transition_Max both
            // frame indexes advance and the next narration starts, which holds the count still for
            // the length of that narration.
            if (VO.IsPlaying == false)
            {
                Show.Transition++;

                if (Show.Transition == Show.Transition_Max)
                {
                    Show.Counter = 0;
                    Show.Transition = 0;

                    Show.Current_Frame++;
                    // After the last frame the show wraps to the first and plays the same shuffled
                    // order again.
                    if (Show.Current_Frame > Show.Frames.Count - 1) Show.Current_Frame = 0;

                    Show.Next_Frame++;
                    if (Show.Next_Frame > Show.Frames.Count - 1) Show.Next_Frame = 0;

                    VO = MySoundBank.GetCue("Nursery Rhymes_" + (Show.Frames[Show.Current_Frame] + 1));
                    VO.Play();
                }
            }

            // The bar eases toward its target by a tenth of the remaining distance each frame; a
            // gap of 100 closes by 10, then by 9, and so on.
            Show.Y += (Show.Target_Y - Show.Y) / 10;

            // The card strip scrolls on every slide-show frame, unlike in the gallery, where it
            // needs full zoom.
            Scroll_Move();
        }

        void Slide_Show_Draw()
        {
            // While narration plays, the current frame is drawn fully opaque. Otherwise it
            // crossfades to the next frame with t = Transition / Transition_Max; halfway through,
            // both are drawn at half alpha.
            if (VO.IsPlaying)
            {
                spriteBatch.Draw(images[Show.Frames[Show.Current_Frame]], Vector2.Zero, Color.White);
                spriteBatch.Draw(text[Show.Frames[Show.Current_Frame]], Vector2.Zero, Color.White);
            }
            else
            {
                spriteBatch.Draw(images[Show.Frames[Show.Current_Frame]], Vector2.Zero, Color.Lerp(Color.White, Color.Transparent, Show.Transition / (float)Show.Transition_Max));
                spriteBatch.Draw(text[Show.Frames[Show.Current_Frame]], Vector2.Zero, Color.Lerp(Color.White, Color.Transparent, Show.Transition / (float)Show.Transition_Max));

                spriteBatch.Draw(images[Show.Frames[Show.Next_Frame]], Vector2.Zero, Color.Lerp(Color.Transparent, Color.White, Show.Transition / (float)Show.Transition_Max));
                spriteBatch.Draw(text[Show.Frames[Show.Next_Frame]], Vector2.Zero, Color.Lerp(Color.Transparent, Color.White, Show.Transition / (float)Show.Transition_Max));
            }

            // The cards are drawn over the slide but under the control bar.
            Scroll_Draw();

            // The bar, its icons and its labels all follow Show.Y, so they slide off-screen
            // together when the bar is hidden.
            spriteBatch.Draw(image_show_bar, new Vector2(640, Show.Y), null, Color.White, 0f, new Vector2(image_show_bar.Width / 2, image_show_bar.Height / 2), 1f, SpriteEffects.None, 0f);
            spriteBatch.Draw(image_control_a, new Vector2(1216 - image_control_b.Width, Show.Y), null, Color.White, 0f, new Vector2(0, image_control_dpad.Height / 2), 1f, SpriteEffects.None, 0f);
            spriteBatch.DrawString(Font, "Show/Hide", new Vector2(1216 - image_control_b.Width - Font.MeasureString("Show/Hide").X, Show.Y), Color.Black, 0f, new Vector2(0, Font.MeasureString("0").Y / 2), 1f, SpriteEffects.None, 0f);

            spriteBatch.Draw(image_control_b, new Vector2(64, Show.Y), null, Color.White, 0f, new Vector2(0, image_control_dpad.Height / 2), 1f, SpriteEffects.None, 0f);
            spriteBatch.DrawString(Font, "EXIT", new Vector2(64 + image_control_b.Width, Show.Y), Color.Black, 0f, new Vector2(0, Font.MeasureString("0").Y / 2), 1f, SpriteEffects.None, 0f);

            // The bar's centre shows the title of the frame currently being narrated.
            spriteBatch.DrawString(Font, Titles[Show.Frames[Show.Current_Frame]], new Vector2(640, Show.Y), Color.Black, 0f, new Vector2(Font.MeasureString(Titles[Show.Frames[Show.Current_Frame]]).X / 2, Font.MeasureString("0").Y / 2), 1f, SpriteEffects.None, 0f);
        }

        void Slide_Show_Nav()
        {
            // One latch covers both d-pad directions and is cleared only when both are released.
            if (Control.DPad.Left == ButtonState.Released && Control.DPad.Right == ButtonState.Released) Dpad_Pressed = false;

            if (Control.DPad.Left == ButtonState.Pressed
                && !Dpad_Pressed)
            {
                // Speed wraps around: Left from 60 gives 0, which becomes 1200; Right from 1200
                // gives 1260, which becomes 60. Counter and Transition are reset, which restarts
                // any crossfade in progress.
                Show.Speed -= 60;
                if (Show.Speed <= 0) Show.Speed = 1200;
                Show.Counter = 0;
                Show.Transition = 0;

                MySoundBank.PlayCue("click_nav");
                Dpad_Pressed = true;
            }

            if (Control.DPad.Right == ButtonState.Pressed
                && !Dpad_Pressed)
            {
                Show.Speed += 60;
                if (Show.Speed > 1200) Show.Speed = 60;
                Show.Counter = 0;
                Show.Transition = 0;

                MySoundBank.PlayCue("click_nav");
                Dpad_Pressed = true;
            }

            if (Control.Buttons.A == ButtonState.Released) A_Pressed = false;
            if (Control.Buttons.A == ButtonState.Pressed
                && !A_Pressed)
            {
                // When hidden, the target is 720 plus half the bar's height, which puts the bar's
                // centre that far below the bottom edge so the whole bar is off-screen;
                // Slide_Show_Move eases Show.Y there.
                if (Show.Show_Bar)
                {
                    Show.Show_Bar = false;
                    Show.Target_Y = 720 + image_show_bar.Height / 2;
                }
                else
                {
                    Show.Show_Bar = true;
                    Show.Target_Y = 684 - image_control_dpad.Height / 2;
                }

                MySoundBank.PlayCue("click_press");
                A_Pressed = true;
            }

            if (Control.Buttons.B == ButtonState.Released) B_Pressed = false;
            if (Control.Buttons.B == ButtonState.Pressed
                && !B_Pressed)
            {
                // Leaving the show stops the narration and replaces the cue; Init_Title later
                // restores the music volume that Slide_Show_Init lowered.
                if (VO.IsPlaying)
                {
                    VO.Stop(AudioStopOptions.Immediate);
                    VO = MySoundBank.GetCue("Nursery Rhymes_1");
                }

                FadeTo(state.Title);
                MySoundBank.PlayCue("click_press");
                B_Pressed = true;
            }
        }

        /// <summary>
        /// Moves the strip up one pixel per call. Once Y drops below minus one card height, Y goes
        /// back to 0 and Card advances, wrapping 19 to 0, so the second card drawn by Scroll_Draw
        /// now takes the first slot and the motion looks continuous.
        /// </summary>
        void Scroll_Move()
        {
            Scroll.Y--;

            if (Scroll.Y < -cards[0].Height)
            {
                Scroll.Y = 0;

                Scroll.Card++;
                if (Scroll.Card > cards.Length - 1) Scroll.Card = 0;
            }
        }

        /// <summary>
        /// Draws four consecutive cards starting at Scroll.Card, stacked downward from Scroll.Y at
        /// x = 775, with the index wrapping 19 to 0. Every offset uses cards[0].Height, so the
        /// cards are laid out as if they share that height.
        /// </summary>
        void Scroll_Draw()
        {
            int Card = Scroll.Card;

            for (int i = 0; i < 4; i++)
            {
                spriteBatch.Draw(cards[Card], new Vector2(775, Scroll.Y + i * cards[0].Height), null, Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);

                Card++;
                if (Card > cards.Length - 1) Card = 0;
            }
        }

        private void Create_Playlist()
        {
            List<string> List = new List<string>();

            for (int i = 0; i < Tracks.Length; i++)
            {
                List.Add(Tracks[i]);
            }

            Playlist = new List<string>();

            for (int i = 0; i < Tracks.Length; i++)
            {
                // The same pick-and-remove shuffle as Slide_Show_Init, applied to the three track
                // names.
                int pick = MyMath.GetRandomInteger(0, List.Count - 1);

                Playlist.Add(List[pick]);
                List.RemoveAt(pick);
            }

            // Play_Music starts from the first entry of the new order.
            Track = 0;
        }

        /// <summary>
        /// A new cue is fetched and played only after the current one has finished and while music
        /// is on. Track wraps, so the shuffled order repeats until Init_Title builds a new one.
        /// </summary>
        private void Play_Music()
        {
            if (!Music.IsPlaying && Music_Is_On)
            {
                Music = MySoundBank.GetCue(Playlist[Track]);
                Music.Play();

                Track++;
                if (Track > Playlist.Count - 1) Track = 0;
            }
        }

        /// <summary>
        /// Layout: icons are centred at x = 700, labels are left-aligned at 730, and rows are 50
        /// apart from y = 415, so A is at 415, X at 465, LB at 515 and B at 565.
        /// </summary>
        void Draw_Main_Menu()
        {
            int x = 700; // context
            int x2 = x + 30; // text
            int y = 50;
            int y2 = 415;

            spriteBatch.Draw(image_control_a, new Vector2(x, y2), null, Color.White, 0f, new Vector2(image_control_a.Width / 2, image_control_a.Height / 2), 1f, SpriteEffects.None, 0f);
            spriteBatch.DrawString(Font, "Slide Show (on/off)", new Vector2(x2, y2), Color.Black, 0f, new Vector2(0, Font.MeasureString("0").Y / 2), 1f, SpriteEffects.None, 0f);

            spriteBatch.Draw(image_control_x, new Vector2(x, y2 + y), null, Color.White, 0f, new Vector2(image_control_x.Width / 2, image_control_x.Height / 2), 1f, SpriteEffects.None, 0f);
            spriteBatch.DrawString(Font, "Gallery", new Vector2(x2, y2 + y), Color.Black, 0f, new Vector2(0, Font.MeasureString("0").Y / 2), 1f, SpriteEffects.None, 0f);

            if (!Press_Start)
            {
                spriteBatch.Draw(image_control_lb, new Vector2(x, y2 + y * 2), null, Color.White, 0f, new Vector2(image_control_lb.Width / 2, image_control_lb.Height / 2), 1f, SpriteEffects.None, 0f);
                // The label shows the current Music_Is_On value, which LB toggles in Title.
                if (Music_Is_On) spriteBatch.DrawString(Font, "Music (on)", new Vector2(x2, y2 + y * 2), Color.Black, 0f, new Vector2(0, Font.MeasureString("0").Y / 2), 1f, SpriteEffects.None, 0f);
                else spriteBatch.DrawString(Font, "Music (off)", new Vector2(x2, y2 + y * 2), Color.Black, 0f, new Vector2(0, Font.MeasureString("0").Y / 2), 1f, SpriteEffects.None, 0f);
            }

            // The unlock row appears only in trial mode, the only mode in which Title's B handler
            // does anything.
            if (Guide.IsTrialMode)
            {
                spriteBatch.Draw(image_control_b, new Vector2(x, y2 + y * 3), null, Color.White, 0f, new Vector2(image_control_b.Width / 2, image_control_b.Height / 2), 1f, SpriteEffects.None, 0f);
                spriteBatch.DrawString(Font, "Unlock Full Version", new Vector2(x2, y2 + y * 3), Color.Black, 0f, new Vector2(0, Font.MeasureString("0").Y / 2), 1f, SpriteEffects.None, 0f);
            }
        }

        /// <summary>
        /// Only records the target and starts the fade-out; State stays unchanged until FadeScreen
        /// reaches full black.
        /// </summary>
        void FadeTo(state next_state)
        {
            TargetState = next_state;
            FadeTarget = 255;
        }

        /// <summary>
        /// Trace: Fade rises 25 per call, 0 to 250 over ten calls; the eleventh call gives 275,
        /// which clamps to 255, switches State, runs the new screen's Init and sets FadeTarget to
        /// 0. In that same call the second block brings Fade to 230, and it then falls 25 per call
        /// until 5 becomes -20, which clamps to 0.
        /// </summary>
        void FadeScreen()
        {
            if (Fade < FadeTarget)
            {
                Fade += 25;

                if (Fade > FadeTarget)
                {
                    Fade = FadeTarget;
                    State = TargetState; // change screens

                    // Each state has its own Init method, and the Load state has none.
                    if (State == state.Title) Init_Title();
                    if (State == state.Gallery) Gallery_Init();
                    if (State == state.Slide_Show) Slide_Show_Init();

                    FadeTarget = 0;
                }
            }

            if (Fade > FadeTarget)
            {
                Fade -= 25;

                if (Fade < FadeTarget) Fade = FadeTarget;
            }
        }

        /// <summary>
        /// Only records the request; Error_Show opens the box on a later Update. Setting Show
        /// pauses the game logic at once, and Requested marks that the box has not been opened yet.
        /// </summary>
        private void Error_Call(PlayerIndex player, string title, string text, List<string> buttons, MessageBoxIcon alert) // buttons - acccepted buttons
        {
            Error.Player = player;
            Error.Show = true;
            Error.Requested = true;

            Error.Title = title;
            Error.Text = text;
            Error.Buttons = buttons;
            Error.Alert = alert;
        }

        private void Error_Show()
        {
            if (Error.Show)
            {
                if (!Guide.IsVisible && Error.Requested)
                {
                    // The box is opened only once the Guide is not visible, with button 0 as the
                    // default. Clearing Requested ensures each Error_Call opens just one box.
                    Error.Result = Guide.BeginShowMessageBox(Error.Player, Error.Title, Error.Text, Error.Buttons, 0, MessageBoxIcon.Alert, null, null);
                    Error.Requested = false;
                }

                // Polled every frame once this box is open; EndShowMessageBox completes the async
                // call, and Show is cleared only then.
                if (!Error.Requested && Error.Result.IsCompleted)
                {
                    Guide.EndShowMessageBox(Error.Result);
                    Error.Show = false;
                }
            }
        }
    }
}
