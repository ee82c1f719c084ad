/*
 * Drives the game through its slide show with scripted GameRun iterators handed to Play. Each
 * script yields frame counts, Until waits and screen captures, and between steps it asserts on
 * game fields read by name. ToShow is the shared opening every test starts from: it reaches the
 * menu, taps A and waits until the state is Slide_Show and fully faded in. Show, Of and Narration
 * read the show object and its fields so the assertions can follow its frame order, narration cue,
 * bar position and speed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static Rhymes.Tests.GameRun;

namespace Rhymes.Tests
{
    public class SlideShowTests
    {
        /// <summary>
        /// The menu walk and the tap are re-yielded so the runner plays them as part of the
        /// caller's script, and waiting for Faded makes later captures and field reads start after
        /// the fade has finished.
        /// </summary>
        static IEnumerable<object> ToShow(GameRun run)
        {
            foreach (var step in run.ToMenu()) yield return step;
            foreach (var step in run.Tap(Buttons.A)) yield return step;
            yield return Until(() => run.State == "Slide_Show" && run.Faded);
        }

        static object Show(GameRun run) { return run.Get<object>("Show"); }

        static T Of<T>(GameRun run, string field) { return run.Get<T>(field, Show(run)); }

        /// <summary>
        /// Frames holds zero-based rhyme numbers in shown order while cue names count from one, so
        /// a Frames entry of 4 at that position maps to the cue Nursery Rhymes_5.
        /// </summary>
        static string Narration(GameRun run, int frame) { return "Nursery Rhymes_" + (Of<List<int>>(run, "Frames")[frame] + 1); }

        [Fact]
        public void ShowsEachRhymeWithItsNarrationThenCrossfadesToTheNextAndGoesRound()
        {
            Play(run => TheShow(run));
        }

        static IEnumerable<object> TheShow(GameRun run)
        {
            foreach (var step in ToShow(run)) yield return step;
            var frames = Of<List<int>>(run, "Frames");
            // Sorting and comparing with 0 to 29 fails on any missing or repeated rhyme, so Frames
            // must be a permutation of the thirty rhymes.
            Assert.Equal(Enumerable.Range(0, 30), frames.OrderBy(f => f));
            Assert.Equal(Narration(run, 0), run.Get<Cue>("VO").Name);
            Assert.True(run.Playing(Narration(run, 0)));
            // Music is expected at a quarter volume under the narration, and the Leave test
            // expects it back at 1 on the title.
            Assert.Equal(0.25f, run.MusicVolume);

            yield return run.Captured();
            var images = run.Get<Texture2D[]>("images");
            Assert.True(run.Shows(images[frames[0]], 300, 300), "the rhyme's picture fills the screen");
            // Y is the bar's vertical position; the title is sampled in a 60 by 20 box spanning 10
            // pixels above and below it.
            int bar = (int)Of<float>(run, "Y");
            Assert.True(run.DarkPixels(new Rectangle(610, bar - 10, 60, 20)) > 20, "the title is on the bar");

            float scroll = run.Get<float>("Y", run.Get<object>("Scroll"));
            yield return 10;
            // The card strip is expected to move up one unit per frame, so ten frames take exactly
            // 10 off its Y.
            Assert.Equal(scroll - 10, run.Get<float>("Y", run.Get<object>("Scroll")));
            Assert.Equal(0, Of<int>(run, "Transition")); // held while the narration plays

            yield return Until(() => !run.Get<Cue>("VO").IsPlaying);
            // Timing starts when the narration stops, so reaching frame 1 about 60 frames later
            // shows that the crossfade waits for the voice-over and then runs its full length.
            int ended = run.Frame;
            yield return Until(() => Of<int>(run, "Current_Frame") == 1);
            Assert.InRange(run.Frame - ended, 59, 61); // a 60-frame crossfade
            // Next_Frame runs one ahead of Current_Frame, so landing on 1 makes it 2.
            Assert.Equal(2, Of<int>(run, "Next_Frame"));
            Assert.True(run.Playing(Narration(run, 1)));
            yield return run.Captured();
            Assert.True(run.Shows(images[frames[1]], 300, 300));

            // Forcing the last position tests the wraparound: from 29 the show must advance to 0
            // with Next_Frame 1 and restart the first rhyme's narration.
            run.Set("Current_Frame", 29, Show(run)); // the 30th rhyme
            run.Set("Next_Frame", 0, Show(run));
            yield return Until(() => Of<int>(run, "Current_Frame") == 0);
            Assert.Equal(1, Of<int>(run, "Next_Frame"));
            Assert.True(run.Playing(Narration(run, 0)));
            Assert.True(run.Get<int>("Card", run.Get<object>("Scroll")) > 0, "the card strip has stepped on");
        }

        [Fact]
        public void AHidesAndShowsTheBarOncePerPress()
        {
            Play(run => Bar(run));
        }

        static IEnumerable<object> Bar(GameRun run)
        {
            foreach (var step in ToShow(run)) yield return step;
            float shown = Of<float>(run, "Y");
            run.Pads[0].Press(Buttons.A);
            yield return 1;
            Assert.True(run.Playing("click_press"));
            float hidden = Of<float>(run, "Target_Y");
            Assert.True(hidden > 720, "the hidden bar is below the bottom edge");
            // The bar eases toward Target_Y by a tenth of the remaining gap each frame, so from
            // shown S toward hidden H the first frame lands at S + (H - S) / 10, checked to three
            // decimals.
            Assert.Equal(shown + (hidden - shown) / 10, Of<float>(run, "Y"), 3);
            // Target_Y still equalling hidden after 20 held frames shows the toggle fires on the
            // press, not on every held frame.
            yield return 20; // held: toggles once
            Assert.Equal(hidden, Of<float>(run, "Target_Y"));
            run.Pads[0].Release(Buttons.A);
            yield return 60;
            // Sixty more tenth-steps leave under a five-hundredth of the original gap, so Y ends
            // within a pixel of the bottom edge.
            Assert.True(Of<float>(run, "Y") > 720 - 1);

            foreach (var step in run.Tap(Buttons.A)) yield return step;
            Assert.Equal(shown, Of<float>(run, "Target_Y"));
            yield return 80;
            // The check is to zero decimal places, so after 80 frames of easing Y only needs to
            // round to the shown position.
            Assert.Equal(shown, Of<float>(run, "Y"), 0);
        }

        [Fact]
        public void DPadStepsTheSpeedOncePerPressAndWraps()
        {
            Play(run => Speed(run));
        }

        static IEnumerable<object> Speed(GameRun run)
        {
            foreach (var step in ToShow(run)) yield return step;
            Assert.Equal(300, Of<int>(run, "Speed"));
            run.Pads[0].Press(Buttons.DPadLeft);
            yield return 1;
            Assert.True(run.Playing("click_nav"));
            yield return 10; // held: steps once
            Assert.Equal(240, Of<int>(run, "Speed"));
            run.Pads[0].Release(Buttons.DPadLeft);
            // The extra frame after release lets the next Tap start from a released button so it
            // counts as a new press.
            yield return 1;

            // Four taps from 240 go 180, 120, 60 and then wrap to 1200; the Right taps then wrap
            // 1200 to 60 and step to 120, so the test expects steps of 60 between 60 and 1200.
            for (int i = 0; i < 4; i++) foreach (var step in run.Tap(Buttons.DPadLeft)) yield return step;
            Assert.Equal(1200, Of<int>(run, "Speed")); // 60 wraps round to 1200
            foreach (var step in run.Tap(Buttons.DPadRight)) yield return step;
            Assert.Equal(60, Of<int>(run, "Speed"));
            foreach (var step in run.Tap(Buttons.DPadRight)) yield return step;
            Assert.Equal(120, Of<int>(run, "Speed"));
        }

        [Fact]
        public void BStopsTheNarrationAndFadesBackToTheMenu()
        {
            Play(run => Leave(run));
        }

        static IEnumerable<object> Leave(GameRun run)
        {
            foreach (var step in ToShow(run)) yield return step;
            string narration = Narration(run, 0);
            run.Pads[0].Press(Buttons.B);
            yield return 1;
            run.Pads[0].Release(Buttons.B);
            // The narration must already be stopped one frame after B, well before the fade back
            // to the title ends.
            Assert.False(run.Playing(narration));
            Assert.True(run.Playing("click_press"));
            yield return Until(() => run.State == "Title" && run.Faded);
            // Press_Start being false on return sets this apart from the first arrival at the
            // title, where StartTests expects it true.
            Assert.False(run.Get<bool>("Press_Start"));
            Assert.Equal(1f, run.MusicVolume);
            Assert.True(run.Get<Cue>("Music").IsPlaying);
        }
    }
}
