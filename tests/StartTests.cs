/*
 * Checks start-up through to the title. In the Load state LOADING is drawn in the centre. Once the
 * state is Title and faded, every image, text and card texture is loaded, the welcome narration
 * plays and music plays from a three-track playlist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Rhymes.Tests
{
    public class StartTests
    {
        [Fact]
        public void DrawsLoadingThenLoadsContentAndReachesTheTitleWithMusic()
        {
            GameRun.Play(run => Script(run));
        }

        static IEnumerable<object> Script(GameRun run)
        {
            Assert.Equal("Load", run.State);
            yield return run.Captured();
            Assert.True(run.DarkPixels(new Rectangle(560, 330, 160, 60)) > 50, "LOADING is drawn in the centre");

            yield return GameRun.Until(() => run.State == "Title" && run.Faded);
            Assert.All(run.Get<Texture2D[]>("images").Concat(run.Get<Texture2D[]>("text")).Concat(run.Get<Texture2D[]>("cards")), Assert.NotNull);
            Assert.True(run.Get<bool>("Press_Start"));
            Assert.True(run.Playing("Nursery Rhymes_Welcome 01"));
            var playlist = run.Get<List<string>>("Playlist");
            // Sorting before comparing allows any order, so only the set of tracks is fixed, and
            // the Music cue must be whichever track comes first.
            Assert.Equal(new[] { "track0", "track1", "track2" }, playlist.OrderBy(t => t));
            var music = run.Get<Cue>("Music");
            Assert.Equal(playlist[0], music.Name);
            Assert.True(music.IsPlaying);
        }
    }
}
