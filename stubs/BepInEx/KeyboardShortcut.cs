// A plain stand-in for the mod loader's keyboard shortcut setting type.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BepInEx.Configuration;

public struct KeyboardShortcut
{
    public static readonly KeyboardShortcut Empty = default;

    private readonly KeyCode[] _modifiers;

    public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
    {
        MainKey = mainKey;
        _modifiers = modifiers;
    }

    public KeyCode MainKey { get; }

    // default(KeyboardShortcut) has no array, and must still read as "no modifiers".
    public IEnumerable<KeyCode> Modifiers => _modifiers ?? Enumerable.Empty<KeyCode>();

    public bool IsDown() => MainKey != KeyCode.None && Input.GetKeyDown(MainKey) && Modifiers.All(Input.GetKey);

    // The main key comes first; Deserialize reads it back in the same order.
    public override string ToString() =>
        MainKey == KeyCode.None ? "None" : string.Join(" + ", new[] { MainKey }.Concat(Modifiers));

    public static KeyboardShortcut Deserialize(string text)
    {
        var keys = new List<KeyCode>();
        foreach (var part in (text ?? "").Split('+'))
        {
            // Text that isn't a key turns the shortcut off rather than guessing.
            if (!Enum.TryParse(part.Trim(), true, out KeyCode key))
            {
                return Empty;
            }

            keys.Add(key);
        }

        return new KeyboardShortcut(keys[0], keys.Skip(1).ToArray());
    }
}
