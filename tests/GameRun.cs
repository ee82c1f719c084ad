using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Bed_Time_Nursery_Rhymes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Rhymes.Tests
{
    /// <summary>
    /// Runs the real Game1, made as Program.Main makes it, with stand-in pads attached, and steps a
    /// script from a component after each of the game's updates. The script yields a number of
    /// frames to wait, or a condition to wait for; the game exits when the script ends.
    /// </summary>
    class GameRun : DrawableGameComponent
    {
        public readonly new Game1 Game;
        public readonly VirtualGamePad[] Pads;
        public int Frame;
        public Color[] Screen;
        public bool Capture;
        IEnumerator<object> Script;
        Func<bool> Condition;
        int Wait, Limit;
        ExceptionDispatchInfo Failure;

        GameRun(Game1 game, int pads) : base(game)
        {
            Game = game;
            Pads = Enumerable.Range(0, pads).Select(i => new VirtualGamePad()).ToArray();
        }

        public static GameRun Play(Func<GameRun, IEnumerable<object>> script, int pads = 1)
        {
            GameRun run;
            try
            {
                using (Game1 game = new Game1())
                {
                    run = new GameRun(game, pads);
                    run.Script = script(run).GetEnumerator();
                    game.Components.Add(run);
                    game.Run();
                    run.DisposeSounds();
                }
            }
            finally { ResetMonoGame(); }
            if (run.Failure != null) run.Failure.Throw();
            return run;
        }

        /// <summary>Runs a game with standard output captured; signs out any profile the script signs in.</summary>
        public static void PlayCapturingOutput(Func<GameRun, StringWriter, IEnumerable<object>> script)
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try { Play(run => script(run, output)); }
            finally
            {
                Console.SetOut(console);
                Gamer.SignedInGamers.Clear();
            }
        }

        /// <summary>Signs a profile in to LIVE on a player's pad, with the purchase privilege.</summary>
        public static void SignInToLive(PlayerIndex player)
        {
            var gamer = new SignedInGamer(player) { IsSignedInToLive = true };
            gamer.Privileges.AllowPurchaseContent = true;
            Gamer.SignedInGamers.Add(gamer);
        }

        /// <summary>
        /// MonoGame keeps static state past a game's end that breaks the next game in the same
        /// process: the closed game's GL context, queued for deletion after SDL has quit (MonoGame
        /// issue 7353), and the sound system marked as started though its OpenAL device is closed.
        /// </summary>
        static void ResetMonoGame()
        {
            var statics = BindingFlags.NonPublic | BindingFlags.Static;
            ((List<IntPtr>)typeof(GraphicsDevice).GetField("_disposeContexts", statics).GetValue(null)).Clear();
            var sound = typeof(SoundEffect).GetField("_systemState", statics);
            sound.SetValue(null, Enum.ToObject(sound.FieldType, 0)); // NotInitialized
        }

        /// <summary>
        /// Frees the game's waves and the sound instances that MonoGame pools across games while
        /// their OpenAL device is still open; left to the finalizers, they would free sources and
        /// buffers of the next game's device.
        /// </summary>
        void DisposeSounds()
        {
            Get<WaveBank>("MyWaveBank").Dispose();
            var pool = typeof(SoundEffect).Assembly.GetType("Microsoft.Xna.Framework.Audio.SoundEffectInstancePool");
            foreach (string field in new[] { "_playingInstances", "_pooledInstances" })
            {
                var instances = (List<SoundEffectInstance>)pool.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                foreach (var instance in instances.ToArray()) instance.Dispose();
                instances.Clear();
            }
        }

        /// <summary>A failed step ends the game, which then closes as usual before the test fails.</summary>
        public override void Update(GameTime gameTime)
        {
            Frame++;
            try { Step(); }
            catch (Exception e)
            {
                Failure = ExceptionDispatchInfo.Capture(e);
                Game.Exit();
            }
        }

        void Step()
        {
            if (Condition != null)
            {
                if (!Condition()) { if (--Limit == 0) throw new TimeoutException("condition not met in time at frame " + Frame + " in " + State + " fade " + Get<int>("Fade") + "/" + Get<int>("FadeTarget")); return; }
                Condition = null;
            }
            else if (--Wait > 0) return;

            if (!Script.MoveNext()) { Game.Exit(); return; }
            if (Script.Current is int frames) Wait = frames;
            else { Condition = (Func<bool>)Script.Current; Limit = 1200; }
        }

        public override void Draw(GameTime gameTime)
        {
            if (!Capture) return;
            Screen = new Color[1280 * 720];
            GraphicsDevice.GetBackBufferData(Screen);
            Capture = false;
        }

        /// <summary>Dark pixels of the last captured frame within a rectangle.</summary>
        public int DarkPixels(Rectangle area)
        {
            int count = 0;
            for (int y = area.Top; y < area.Bottom; y++)
                for (int x = area.Left; x < area.Right; x++)
                    if (Screen[y * 1280 + x].R < 64) count++;
            return count;
        }

        /// <summary>A private field of the game, or of one of its objects, by name.</summary>
        public T Get<T>(string field, object from = null)
        {
            from = from ?? Game;
            return (T)from.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(from);
        }

        public void Set(string field, object value, object on)
        {
            on.GetType().GetField(field).SetValue(on, value);
        }

        /// <summary>The volume of the game's Music category.</summary>
        public float MusicVolume { get { return Get<float[]>("_volume", Get<AudioCategory>("VolumeMusic"))[0]; } }

        /// <summary>Whether a pixel of the last captured frame has a placeholder texture's flat colour.</summary>
        public bool Shows(Texture2D texture, int x, int y)
        {
            var colour = new Color[1];
            texture.GetData(0, new Rectangle(0, 0, 1, 1), colour, 0, 1);
            Color pixel = Screen[y * 1280 + x];
            return Math.Abs(pixel.R - colour[0].R) < 3 && Math.Abs(pixel.G - colour[0].G) < 3 && Math.Abs(pixel.B - colour[0].B) < 3;
        }

        public string State { get { return Get<object>("State").ToString(); } }

        public bool Faded { get { return Get<int>("Fade") == 0 && Get<int>("FadeTarget") == 0; } }

        /// <summary>Whether a cue of that name is playing in the game's audio engine.</summary>
        public bool Playing(string cue)
        {
            var engine = Get<AudioEngine>("MyAudioEngine");
            return Get<List<Cue>>("ActiveCues", engine).Any(c => c.Name == cue && c.IsPlaying);
        }

        /// <summary>Presses a button on a pad for one frame of the game, then releases it for one.</summary>
        public IEnumerable<object> Tap(Buttons button, int pad = 0)
        {
            Pads[pad].Press(button);
            yield return 1;
            Pads[pad].Release(button);
            yield return 1;
        }

        /// <summary>From the start to the main menu, with Start on the first pad.</summary>
        public IEnumerable<object> ToMenu()
        {
            yield return Until(() => State == "Title" && Faded);
            foreach (var step in Tap(Buttons.Start)) yield return step;
        }

        public static object Until(Func<bool> condition) { return condition; }

        /// <summary>Waits for the next drawn frame and reads it back.</summary>
        public object Captured()
        {
            Screen = null;
            Capture = true;
            return Until(() => Screen != null);
        }
    }
}
