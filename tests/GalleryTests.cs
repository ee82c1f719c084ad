/*
 * Drives the gallery screen of the real game through the pads, then checks it by reflection on its
 * fields, by the cues playing in its audio engine and by pixels of captured frames. Each test
 * passes a script to Play, which steps it after every game update. ToGallery brings a fresh game
 * from the title, through the menu and X, to a fully faded-in gallery. Each script then presses or
 * releases buttons or the left stick, waits frames or conditions, and asserts. The trial flag and
 * the signed-in profiles are static and shared by every game in the process, so the wrappers put
 * them back afterwards and the next test starts in trial with no profile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static Rhymes.Tests.GameRun;

namespace Rhymes.Tests
{
    public class GalleryTests
    {
        /// <summary>
        /// Yields the steps from a fresh game to the gallery: the menu, a tap on X, then a wait
        /// until the state is Gallery and both fade values are back at 0, so no assertion runs
        /// mid-fade.
        /// </summary>
        static IEnumerable<object> ToGallery(GameRun run)
        {
            foreach (var step in run.ToMenu()) yield return step;
            foreach (var step in run.Tap(Buttons.X)) yield return step;
            yield return Until(() => run.State == "Gallery" && run.Faded);
        }

        /// <summary>
        /// Reads a field of the game's Gallery object rather than of the game itself; the Gallery
        /// object is fetched again on every call.
        /// </summary>
        static T Of<T>(GameRun run, string field) { return run.Get<T>(field, run.Get<object>("Gallery")); }

        /// <summary>Runs a game in the full version, which only a test's own call to the guide stand-in sets.</summary>
        static void PlayFullVersion(Func<GameRun, IEnumerable<object>> script)
        {
            // The finally block puts trial mode back even when the script throws, so a failing
            // test cannot leave the next one in the full version.
            Guide.IsTrialMode = false;
            try { Play(script); }
            finally { Guide.IsTrialMode = true; }
        }

        /// <summary>The marker under the thumbnail of a picture, light green, in the last captured frame.</summary>
        static bool MarkerUnder(GameRun run, int image)
        {
            // Row 518 of the 1280-wide frame; the marker of picture n sits at x = 83 + 38n, so
            // picture 15 is read at x 653 and picture 28 at x 1147.
            Color pixel = run.Screen[518 * 1280 + 64 + 19 + image * 38];
            // A white or grey pixel fails because its red and blue are high too; only a strong
            // green with red and blue below 200 passes.
            return pixel.G > 200 && pixel.R < 200 && pixel.B < 200;
        }

        [Fact]
        public void OpensOnTheSixteenthPictureWithItsTitleAndMarker()
        {
            Play(run => Opening(run));
        }

        static IEnumerable<object> Opening(GameRun run)
        {
            foreach (var step in ToGallery(run)) yield return step;
            // The sixteenth picture is index 15, and the gallery's opening cue is still playing
            // once the fade has ended.
            Assert.True(run.Playing("Nursery Rhymes_Select 01"));
            Assert.Equal(15, Of<int>(run, "Image"));
            Assert.Equal("Robin Hood and Little John", run.Get<string[]>("Titles")[15]);
            // Captured waits for the next drawn frame, so every pixel check below reads the same
            // frame.
            yield return run.Captured();
            // Compares the centre pixel with the top-left texel of picture 15, allowing up to 2
            // per channel, so it only holds for a flat-coloured texture.
            Assert.True(run.Shows(run.Get<Texture2D[]>("images")[15], 640, 300), "the centre picture");
            // DarkPixels counts pixels whose red is under 64, so more than 20 of the 1600 in this
            // box means text was drawn there.
            Assert.True(run.DarkPixels(new Rectangle(600, 50, 80, 20)) > 20, "the title on the bar");
            Assert.True(MarkerUnder(run, 15));
            Assert.True(run.DarkPixels(new Rectangle(109, 656, 40, 16)) > 20, "the Back label");
        }

        [Fact]
        public void TrialLocksBrowsingAndBOpensTheMarketplaceOnlyForASignedInProfile()
        {
            PlayCapturingOutput((run, output) => Trial(run, output));
        }

        static IEnumerable<object> Trial(GameRun run, StringWriter output)
        {
            foreach (var step in ToGallery(run)) yield return step;
            yield return run.Captured();
            // In trial, the unlock label at the bottom right must darken more than 50 of the 3200
            // pixels in its box.
            Assert.True(run.DarkPixels(new Rectangle(900, 656, 200, 16)) > 50, "Unlock to Browse Gallery");

            // Both the D-pad and the stick are held fully right for 15 frames, yet in trial no
            // move may start: Move_Duration stays 0 and the picture stays 15.
            run.Pads[0].Press(Buttons.DPadRight);
            run.Pads[0].MoveLeftStickX(1);
            yield return 15;
            Assert.Equal(0, Of<int>(run, "Move_Duration"));
            Assert.Equal(15, Of<int>(run, "Image"));
            run.Pads[0].Release(Buttons.DPadRight);
            run.Pads[0].MoveLeftStickX(0);

            // With no profile signed in, B in the gallery shows neither the marketplace nor a
            // message box.
            foreach (var step in run.Tap(Buttons.B)) yield return step;
            Assert.DoesNotContain("Marketplace", output.ToString());
            Assert.DoesNotContain("MESSAGE", output.ToString());

            // The profile is signed in on the first pad, the one that opened the menu, so B held
            // for a single frame opens the marketplace for player One.
            SignInToLive(PlayerIndex.One);
            run.Pads[0].Press(Buttons.B);
            yield return 1;
            run.Pads[0].Release(Buttons.B);
            Assert.True(run.Playing("click_press"));
            Assert.Contains("Marketplace shown to player One", output.ToString());
        }

        [Fact]
        public void FullVersionBrowsesWithDPadAndStickAndWrapsAtBothEnds()
        {
            PlayFullVersion(run => Browse(run));
        }

        static IEnumerable<object> Browse(GameRun run)
        {
            foreach (var step in ToGallery(run)) yield return step;
            // The start is taken one frame after D-pad right goes down, and the navigation click
            // is already playing by then.
            run.Pads[0].Press(Buttons.DPadRight);
            yield return 1;
            int start = run.Frame;
            Assert.True(run.Playing("click_nav"));
            yield return 1;
            // A negative Move_Amount one frame later means the row slides left toward the next
            // picture.
            Assert.True(Of<int>(run, "Move_Amount") < 0, "the row slides left");
            yield return Until(() => Of<int>(run, "Image") == 16);
            // A D-pad move reaches the new index 10 frames after the start.
            Assert.Equal(10, run.Frame - start);
            run.Pads[0].Release(Buttons.DPadRight); // held through one move: the next one has begun
            // The button is released during the second move, which still ends at 17, 20 frames
            // after the start, and no third move follows.
            yield return Until(() => Of<int>(run, "Image") == 17);
            Assert.Equal(20, run.Frame - start);
            Assert.Equal(0, Of<int>(run, "Move_Duration"));

            // A tap on D-pad left goes back one picture; waiting for Move_Duration 0 waits for the
            // whole move to finish.
            foreach (var step in run.Tap(Buttons.DPadLeft)) yield return step;
            yield return Until(() => Of<int>(run, "Move_Duration") == 0);
            Assert.Equal(16, Of<int>(run, "Image"));

            // The stick is flicked right for one frame only, and its move reaches 17 five frames
            // after the start, against 10 for the D-pad.
            run.Pads[0].MoveLeftStickX(1);
            yield return 1;
            start = run.Frame;
            run.Pads[0].MoveLeftStickX(0);
            yield return Until(() => Of<int>(run, "Image") == 17);
            Assert.Equal(5, run.Frame - start);

            // Held left, the stick keeps stepping from 17 down to 0, then wraps to 29, the last
            // index; each Until has its own 1200-frame limit.
            run.Pads[0].MoveLeftStickX(-1);
            yield return Until(() => Of<int>(run, "Image") == 0);
            yield return Until(() => Of<int>(run, "Image") == 29);
            run.Pads[0].MoveLeftStickX(0); // the move to 28 has begun
            yield return Until(() => Of<int>(run, "Move_Duration") == 0);
            Assert.Equal(28, Of<int>(run, "Image"));
            yield return run.Captured();
            Assert.True(MarkerUnder(run, 28));
            Assert.True(run.Shows(run.Get<Texture2D[]>("images")[28], 640, 300));

            // Held right from 28, the row passes 29 and wraps forward to 0.
            run.Pads[0].MoveLeftStickX(1);
            yield return Until(() => Of<int>(run, "Image") == 0);
            run.Pads[0].MoveLeftStickX(0);
        }

        [Fact]
        public void AZoomsInWithNarrationAndOutAgainAndNothingMovesWhileZoomed()
        {
            PlayFullVersion(run => Zoom(run));
        }

        static IEnumerable<object> Zoom(GameRun run)
        {
            foreach (var step in ToGallery(run)) yield return step;
            // A is held down, and the start is taken one frame after the press.
            run.Pads[0].Press(Buttons.A);
            yield return 1;
            int start = run.Frame;
            Assert.True(run.Playing("click_press"));
            // Zoom_Timer reads 19 eighteen frames after the start and 20 on the next frame.
            yield return Until(() => Of<float>(run, "Zoom_Timer") == 19);
            Assert.Equal(18, run.Frame - start);
            // Picture index 15 narrates the cue numbered 16, and the music drops to a quarter of
            // its volume while zoomed.
            Assert.Equal("Nursery Rhymes_16", run.Get<Cue>("VO").Name);
            Assert.True(run.Get<Cue>("VO").IsPlaying);
            Assert.Equal(0.25f, run.MusicVolume);
            yield return 1;
            Assert.Equal(20f, Of<float>(run, "Zoom_Timer"));
            yield return 10; // held: zooms once
            Assert.True(Of<bool>(run, "Is_Zoomed"));
            run.Pads[0].Release(Buttons.A);

            // Scroll is an object of the game, not of the gallery; its Y is read now so the next
            // check can show that updates kept running while D-pad right and Back were held.
            float scroll = run.Get<float>("Y", run.Get<object>("Scroll"));
            run.Pads[0].Press(Buttons.DPadRight);
            run.Pads[0].Press(Buttons.Back);
            yield return 10;
            // Y falls by exactly 10 over the 10 frames, yet no move started, the state is still
            // Gallery and no fade out began.
            Assert.Equal(scroll - 10, run.Get<float>("Y", run.Get<object>("Scroll")));
            Assert.Equal(0, Of<int>(run, "Move_Duration"));
            Assert.Equal("Gallery", run.State);
            Assert.Equal(0, run.Get<int>("FadeTarget"));
            run.Pads[0].Release(Buttons.DPadRight);
            run.Pads[0].Release(Buttons.Back);
            yield return 1;

            // A second tap on A zooms out, stops the narration and puts the music back to full
            // volume; the timer then runs back to 0 and the picture stays 15.
            foreach (var step in run.Tap(Buttons.A)) yield return step;
            Assert.False(Of<bool>(run, "Is_Zoomed"));
            Assert.False(run.Playing("Nursery Rhymes_16"));
            Assert.Equal(1f, run.MusicVolume);
            yield return Until(() => Of<float>(run, "Zoom_Timer") == 0);
            Assert.Equal(15, Of<int>(run, "Image"));
        }

        [Fact]
        public void BackFadesToTheMenu()
        {
            Play(run => Back(run));
        }

        static IEnumerable<object> Back(GameRun run)
        {
            foreach (var step in ToGallery(run)) yield return step;
            // Back plays a click and fades to the title. Press_Start false means it lands on the
            // menu, not on the press-start prompt, and the narration cue is stopped.
            foreach (var step in run.Tap(Buttons.Back)) yield return step;
            Assert.True(run.Playing("click_press"));
            yield return Until(() => run.State == "Title" && run.Faded);
            Assert.False(run.Get<bool>("Press_Start"));
            Assert.False(run.Get<Cue>("VO").IsPlaying);
        }
    }
}
