/*
 * Drives the title screen's press-start prompt and menu through the pads, then checks the game's
 * fields, its cues, captured pixels and the text the guide writes to standard output. Play steps
 * each script after every game update: the script presses and releases buttons, waits frames or
 * conditions, then asserts. A script that ends in Until(() => false) only ends when the game
 * exits: that condition never holds, so without the exit the run fails by timeout after 1200
 * frames. The unlock script fills the guide's single open-box slot itself and signs a profile in,
 * and PlayCapturingOutput signs that profile out afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static Rhymes.Tests.GameRun;

namespace Rhymes.Tests
{
    public class MenuTests
    {
        [Fact]
        public void StartOnTheSecondPadShowsTheMenuAndOnlyThatPadIsRead()
        {
            // Two pads are attached so that Start can come from the second pad and the first can
            // then be shown to be ignored.
            Play(run => StartOnSecondPad(run), pads: 2);
        }

        static IEnumerable<object> StartOnSecondPad(GameRun run)
        {
            yield return Until(() => run.State == "Title" && run.Faded);
            foreach (var step in run.Tap(Buttons.Start, pad: 1)) yield return step;
            // Start on pad index 1 leaves the prompt for the menu and makes that pad the primary
            // one.
            Assert.False(run.Get<bool>("Press_Start"));
            Assert.Equal(1, run.Get<int>("Primary_Pad"));
            Assert.True(run.Playing("click_press"));

            yield return run.Captured();
            // Each row is checked in a 150 by 24 box centred on its y; more than 30 dark pixels
            // mean its label was drawn.
            foreach (int row in new[] { 415, 465, 515, 565 }) // A, X, LB and, in trial, B
                Assert.True(run.DarkPixels(new Rectangle(730, row - 12, 150, 24)) > 30, "menu row at y " + row);

            // A, X and LB tapped on the first pad, which is not primary, change nothing: no fade
            // starts, the state stays Title and the music stays on.
            foreach (var step in run.Tap(Buttons.A, pad: 0)) yield return step;
            foreach (var step in run.Tap(Buttons.X, pad: 0)) yield return step;
            foreach (var step in run.Tap(Buttons.LeftShoulder, pad: 0)) yield return step;
            yield return 2;
            Assert.Equal("Title", run.State);
            Assert.Equal(0, run.Get<int>("FadeTarget"));
            Assert.True(run.Get<bool>("Music_Is_On"));
        }

        [Fact]
        public void BackOnPressStartExits()
        {
            var run = Play(r => BackOnPressStart(r));
            // Play returns once the game has exited, so a count under 300 frames shows Back ended
            // the game soon after the prompt, well inside the 1200-frame limit.
            Assert.True(run.Frame < 300);
        }

        static IEnumerable<object> BackOnPressStart(GameRun run)
        {
            yield return Until(() => run.State == "Title" && run.Faded);
            run.Pads[0].Press(Buttons.Back);
            yield return Until(() => false); // the game ends before this times out
        }

        [Fact]
        public void BackFromTheMenuReturnsToPressStartAndExitsOnlyOnAFreshPress()
        {
            Play(run => BackFromMenu(run));
        }

        static IEnumerable<object> BackFromMenu(GameRun run)
        {
            foreach (var step in run.ToMenu()) yield return step;
            yield return 10;
            run.Pads[0].Press(Buttons.Back);
            yield return 1;
            // Back on the menu returns to the prompt at once, with a click.
            Assert.True(run.Get<bool>("Press_Start"));
            Assert.True(run.Playing("click_press"));
            yield return 10; // Back still held: no exit
            run.Pads[0].Release(Buttons.Back);
            yield return 2;
            // A fresh press after the release exits the game, and only that exit ends the wait
            // below short of a timeout.
            run.Pads[0].Press(Buttons.Back);
            yield return Until(() => false);
        }

        [Fact]
        public void LeftShoulderTurnsTheMusicOffAndOnOncePerPress()
        {
            Play(run => MusicOffAndOn(run));
        }

        static IEnumerable<object> MusicOffAndOn(GameRun run)
        {
            foreach (var step in run.ToMenu()) yield return step;
            Assert.True(run.Get<Cue>("Music").IsPlaying);
            // Pressing LB turns the music off and stops its cue on the very next frame.
            run.Pads[0].Press(Buttons.LeftShoulder);
            yield return 1;
            Assert.False(run.Get<bool>("Music_Is_On"));
            Assert.False(run.Get<Cue>("Music").IsPlaying);
            yield return 20; // held: toggles once, and no track starts
            Assert.False(run.Get<bool>("Music_Is_On"));
            Assert.False(run.Get<Cue>("Music").IsPlaying);
            run.Pads[0].Release(Buttons.LeftShoulder);
            yield return 2;

            // The name of the track due next is read before the music comes back on, because the
            // new cue must carry that name.
            string next = run.Get<List<string>>("Playlist")[run.Get<int>("Track")];
            foreach (var step in run.Tap(Buttons.LeftShoulder)) yield return step;
            Assert.True(run.Get<bool>("Music_Is_On"));
            yield return 1;
            Assert.Equal(next, run.Get<Cue>("Music").Name);
            Assert.True(run.Get<Cue>("Music").IsPlaying);
        }

        [Fact]
        public void UnlockShowsAMessageWithoutAProfileAndTheMarketplaceWithOne()
        {
            PlayCapturingOutput((run, output) => Unlock(run, output));
        }

        static IEnumerable<object> Unlock(GameRun run, StringWriter output)
        {
            foreach (var step in run.ToMenu()) yield return step;
            run.Pads[0].Press(Buttons.B);
            yield return 1;
            run.Pads[0].Release(Buttons.B);
            // With no profile, B makes the game's Error object show; its public Show field is read
            // by reflection and compared as a boxed true.
            Assert.True(run.Get<object>("Error").GetType().GetField("Show").GetValue(run.Get<object>("Error")) is true);
            OpenTheGuide(); // the box waits while the Guide is open
            run.Pads[0].Press(Buttons.LeftShoulder); // read while the box waits or is open: ignored
            yield return 2;
            run.Pads[0].Release(Buttons.LeftShoulder);
            // Within those 2 frames the game's box has been written out with its player heading,
            // its text and a single Ok button.
            Assert.Contains("MESSAGE FOR PLAYER 1", output.ToString());
            Assert.Contains("A signed in gamer profile is required", output.ToString());
            Assert.Contains("Buttons: Ok", output.ToString());
            yield return 2;
            // The music is still on, so the LB held while the boxes were up was ignored.
            Assert.True(run.Get<bool>("Music_Is_On"));
            foreach (var step in run.Tap(Buttons.LeftShoulder)) yield return step;
            Assert.False(run.Get<bool>("Music_Is_On")); // the menu works again

            run.Pads[0].Press(Buttons.B);
            yield return 1;
            run.Pads[0].Release(Buttons.B);
            OpenTheGuide(); // again: the last box's ended result must not stand for the new one
            yield return 2;
            // Two headings mean the second B showed a new box once the test's guide box had
            // closed.
            Assert.Equal(2, Regex.Matches(output.ToString(), "MESSAGE FOR PLAYER").Count);
            yield return 2;

            // With a profile signed in on pad one, B opens the marketplace instead of showing a
            // box.
            SignInToLive(PlayerIndex.One);
            run.Pads[0].Press(Buttons.B);
            yield return 1;
            Assert.True(run.Playing("click_press"));
            yield return 20; // held: acts once
            run.Pads[0].Release(Buttons.B);
            // Held for 20 frames, B still shows the marketplace only once, adds no box and leaves
            // the game in trial.
            Assert.Single(Regex.Matches(output.ToString(), "Marketplace shown to player One"));
            Assert.Equal(2, Regex.Matches(output.ToString(), "MESSAGE FOR PLAYER").Count);
            Assert.True(Guide.IsTrialMode);
        }

        /// <summary>Opens the Guide with a box of the test's own; the guide stand-in closes it on its next update.</summary>
        static void OpenTheGuide()
        {
            // The guide holds one open box: this call replaces it, so IsVisible stays true until
            // CloseMessageBox completes the box with button 0. No callback or state is passed.
            Guide.BeginShowMessageBox(PlayerIndex.One, "THE GUIDE", "", new List<string> { "Ok" }, 0, MessageBoxIcon.None, null, null);
        }

        [Theory]
        [InlineData(Buttons.A, "Slide_Show")]
        [InlineData(Buttons.X, "Gallery")]
        public void AAndXFadeToTheirScreens(Buttons button, string screen)
        {
            Play(run => FadeTo(run, button, screen));
        }

        static IEnumerable<object> FadeTo(GameRun run, Buttons button, string screen)
        {
            foreach (var step in run.ToMenu()) yield return step;
            foreach (var step in run.Tap(button)) yield return step;
            Assert.True(run.Playing("click_press"));
            // FadeTarget 255 right after the tap means the menu has begun fading to black.
            Assert.Equal(255, run.Get<int>("FadeTarget"));
            yield return Until(() => run.State == screen);
            // The screen switches only once Fade is above 200, near full black; the script then
            // waits for the fade back in.
            Assert.True(run.Get<int>("Fade") > 200); // switched at full black
            yield return Until(() => run.Faded);
            Assert.Equal(screen, run.State);
        }
    }
}
