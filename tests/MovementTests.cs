using CuteRPGPack.Demo;
using UnityEngine;
using Xunit;

namespace CuteRPGPack.Tests
{
    public class MovementTests
    {
        [Fact]
        public void WasdMovesThePlayerAndTheAnimatorFollows()
        {
            var host = new DemoHost();
            GameObject player = host.Scene.Player;

            host.Keyboard.Press("w");
            host.Wait(1f);

            Assert.InRange(player.transform.position.z, 3f, 5f);
            Assert.Equal("MovingState", StateOf(player));
            Assert.True(player.GetComponent<Animator>().GetFloat("Speed") > 0.4f);

            host.Keyboard.Release("w");
            host.Wait(0.5f);
            Assert.Equal("IdleState", StateOf(player));
        }

        internal static string StateOf(GameObject character) =>
            SceneKit.Get<ICharacterState>(character.GetComponent<CharacterStateMachine>(), "currentState")?.GetType().Name;
    }
}
