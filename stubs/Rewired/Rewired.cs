// Plain stand-in for the controller input library: one player whose actions the host presses.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public static class ReInput
    {
        public static bool isReady => true;
        public static PlayerHelper players { get; } = new();

        public sealed class PlayerHelper
        {
            private readonly Player _player = new();

            public Player GetPlayer(int playerId) => _player;
        }
    }

    public sealed class Player
    {
        private readonly Dictionary<string, (int Frame, float Axis)> _pressed = new();

        // The host's press of an action (with an axis value for the UI axes), seen by the next frame.
        public void Press(string action, float axis = 1f) => _pressed[action] = (Time.frameCount + 1, axis);

        public bool GetButtonDown(string action) => _pressed.TryGetValue(action, out var p) && p.Frame == Time.frameCount;
        public bool GetButton(string action) => GetButtonDown(action);
        public float GetAxis(string action) => GetButtonDown(action) ? _pressed[action].Axis : 0f;
    }
}
