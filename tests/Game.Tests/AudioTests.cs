using SoundManager;
using UnityEngine.SceneManagement;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Sound instances started from an EffectSoundBank.</summary>
    public class AudioTests : EngineTest
    {
        static AudioClip Clip(string name, float length) => new AudioClip { name = name, length = length };

        static EffectSoundBank Bank(bool inOrder = false, bool loop = false, params AudioClip[] clips)
        {
            var bank = ScriptableObject.CreateInstance<EffectSoundBank>();
            bank.name = "Bank";
            BootWiring.Set(bank, "clips", clips.Length > 0 ? clips : new[] { Clip("one", 1f) });
            BootWiring.Set(bank, "playInOrder", inOrder);
            BootWiring.Set(bank, "loop", loop);
            return bank;
        }

        [Fact]
        public void AnEffectPlaysItsClipThenDestroysItself()
        {
            var sound = Bank().Play();
            bool finished = false;
            sound.OnFinish(() => finished = true);

            Assert.True(sound.AudioSource.isPlaying);
            Frames(18, 0.05f);
            Assert.True(sound);
            Assert.False(finished);

            Frames(4, 0.05f);

            Assert.True(finished);
            Assert.False(sound);
        }

        [Fact]
        public void ALoopPlaysUntilItIsFadedOut()
        {
            var sound = Bank(loop: true).Play();
            Frames(60, 0.05f);
            Assert.True(sound.IsPlaying);

            sound.FadeOutAndDestroy(0.5f, true);
            Frames(5, 0.05f);
            Assert.True(sound);
            Assert.InRange(sound.AudioSource.volume, 0.4f, 0.6f);
            Frames(7, 0.05f);

            Assert.False(sound);
        }

        [Fact]
        public void APersistentSoundCarriesOnIntoTheNextScene()
        {
            SceneManager.RegisterLoader("Next", () => { });
            var sound = Bank().Play();
            sound.SetPersistant().AutoDestroy = true;

            SceneManager.LoadScene("Next");
            Frames(10, 0.05f);
            Assert.True(sound);
            Assert.True(sound.IsPlaying);

            Frames(12, 0.05f);
            Assert.False(sound);
        }
    }
}
