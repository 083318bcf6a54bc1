using Data;
using Model;
using UnityEngine;
using View.Animals;
using View.Animals.Behaviour;
using Xunit;

namespace Game.Tests
{
    /// <summary>Per-animal behaviour: a herd's animal plans a behaviour into steps and plays them over frames.</summary>
    public class AnimalBehaviourTests : EngineTest
    {
        public AnimalBehaviourTests() => AnimalScene.Live();

        static Animal SpawnDeer(out Herd herd)
        {
            herd = AnimalScene.Herd(12, 12);
            var animal = AnimalsPrefabHolder.Instance.SpawnAnimal(AnimalType.Deer, herd.homeTile, herd);
            Assert.NotNull(animal);
            return animal;
        }

        [Fact]
        public void AnIdlingAnimalPicksABehaviourTurnsOnTheSpotThenIdlesAgain()
        {
            var idle = AnimalScene.Behaviour(BehaviourType.LandIdle, new IdleStep { duration = 2f });
            var turn = AnimalScene.Behaviour(BehaviourType.LandMove, new TurnRight180());
            AnimalScene.Deer(idle, new[] { turn });
            var deer = SpawnDeer(out var herd);
            var bc = deer.behaviourController;
            Assert.Same(idle, bc.CurrentBehaviour);
            Assert.Contains(deer, herd.animals);
            Vector3 facing = deer.transform.forward, spot = deer.transform.position;

            Frames(75, 0.02f); // past the minimum idle time and the once-a-second roll
            Assert.Same(turn, bc.CurrentBehaviour);
            Assert.Equal(2, bc.executionQueue.Count()); // the turn, then the idle planned onto its end
            Assert.True(deer.animator.GetBool("TurnRight180"));

            Frames(80, 0.02f);
            Assert.Equal(1, bc.CurrentBehaviourStep);
            Assert.False(deer.animator.GetBool("TurnRight180"));
            Assert.True(deer.animator.GetBool("Idle"));
            Assert.True(Vector3.Dot(facing, deer.transform.forward) < -0.99f);
            Assert.Equal(spot, deer.transform.position);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AHalfTurnTakesTheHalfTurnTimeOnEitherSide(bool left)
        {
            var idle = AnimalScene.Behaviour(BehaviourType.LandIdle, new IdleStep { duration = 2f });
            var turn = AnimalScene.Behaviour(BehaviourType.LandMove, left ? new TurnLeft180() : new TurnRight180());
            AnimalScene.Deer(idle, new[] { turn });
            var bc = SpawnDeer(out _).behaviourController;

            Frames(75, 0.02f);

            Assert.Same(turn, bc.CurrentBehaviour);
            Assert.Equal(1.5f, bc.executionQueue.GetCurrentBehaviourStepDuration());
        }

        [Theory]
        [InlineData(1.2f, 0.5f)]
        [InlineData(0.8f, 2f)]
        public void AnAnimalOfAverageSizeMovesAtTheConfiguredSpeed(float size, float sizeSpeedFactor)
        {
            var config = AnimalScene.Deer(AnimalScene.Behaviour(BehaviourType.LandIdle, new IdleStep { duration = 2f }), settings: new AnimalBehaviourSettings
            {
                moveSpeed = 2f, sizeSpeedFactor = sizeSpeedFactor, ninetyDegreeTurnDuration = 0.5f, oneEightyDegreeTurnDuration = 1.5f,
                turnLength = 1f, nodeDistanceToReserve = 1, defaultBehaviourMode = BehaviourMode.Land
            });
            config.scale = new Framework.FloatRange(size, size);

            var deer = SpawnDeer(out _);

            Assert.Equal(size, deer.transform.localScale.x, 4);
            Assert.Equal(2f, deer.behaviourController.MoveSpeed, 4);
        }

        [Fact]
        public void APlayerClickStartsTheInteractionBehaviourAtOnceThenTheAnimalIdles()
        {
            var idle = AnimalScene.Behaviour(BehaviourType.LandIdle, new IdleStep { duration = 2f });
            var interaction = AnimalScene.Behaviour(BehaviourType.PlayerInteraction,
                new SetInterruptability { interruptable = false }, new SetAnimalFacingTargetImmediate(), new TurnLeft90());
            AnimalScene.Deer(idle, interactions: new[] { interaction });
            var deer = SpawnDeer(out _);
            var bc = deer.behaviourController;
            Frames(5, 0.02f);
            bc.targetPosition = deer.transform.position + Vector3.right * 3f;

            bc.StartPlayerInteractionBehaviour();

            Assert.Same(interaction, bc.CurrentBehaviour);
            Assert.True(bc.OverridenInterruptable);
            Assert.False(bc.OverridenInterruptableState); // a second click can't cut it short
            Frames(1, 0.02f);
            Assert.True(Vector3.Dot(Vector3.right, deer.transform.forward) > 0.99f);
            Frames(40, 0.02f);
            Assert.True(Vector3.Dot(Vector3.forward, deer.transform.forward) > 0.99f);
            Assert.Same(idle, bc.CurrentBehaviour);
        }
    }
}
