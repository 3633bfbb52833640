/*
 * Checks two camera-shake helpers from the EZCameraShake library on a bare camera.
 * ShakeByDistance's private shake instance is read by reflection to check its magnitude scale with
 * the player five units away. ShakeOnKeyPress must move the camera when LeftShift is tapped.
 */
using EZCameraShake;
using StandIn;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class OutsideLibraryScriptTests : GameTest
    {
        [Fact]
        public void CameraShakesByDistanceAndOnTheShiftKey()
        {
            Start();
            var camera = new GameObject("Camera", typeof(CameraShaker));
            var player = new GameObject("Player");
            var quake = new GameObject("Quake").AddComponent<ShakeByDistance>();
            quake.Player = player;
            player.transform.position = new Vector3(5, 0, 0);
            // Two frames let the component start and measure the distance before its private field
            // is read.
            Engine.Frames(2);
            var shake = (CameraShakeInstance)typeof(ShakeByDistance).GetField("_shakeInstance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(quake);
            Assert.Equal(0.5f, shake.ScaleMagnitude, 3);
            Object.Destroy(quake.gameObject);
            new GameObject("Keys").AddComponent<ShakeOnKeyPress>();
            Engine.Frames(2);
            // The rest position is recorded after the key component has started, so only the tap
            // can move the camera.
            Vector3 rest = camera.transform.localPosition;
            Feed.Tap("LeftShift");
            Engine.Frames(3);
            Assert.NotEqual(rest, camera.transform.localPosition);
        }
    }
}
