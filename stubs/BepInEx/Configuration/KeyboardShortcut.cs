// Stand-in for BepInEx's KeyboardShortcut: a main key plus modifier keys, with the text form "F6 + LeftControl".
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BepInEx.Configuration
{
    public struct KeyboardShortcut : IEquatable<KeyboardShortcut>
    {
        public static readonly KeyboardShortcut Empty = new KeyboardShortcut();

        /// <summary>Main key first, then the modifiers; null for Empty.</summary>
        private readonly KeyCode[] _keys;

        /// <summary>
        /// Modifiers that are None, repeated, or the main key itself are dropped. A shortcut with
        /// modifiers needs a main key.
        /// </summary>
        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            var keys = new List<KeyCode> { mainKey };
            if (modifiers != null)
            {
                foreach (KeyCode modifier in modifiers)
                {
                    if (modifier != KeyCode.None && !keys.Contains(modifier))
                    {
                        keys.Add(modifier);
                    }
                }
            }

            if (mainKey == KeyCode.None && keys.Count > 1)
            {
                throw new ArgumentException("A shortcut with modifiers needs a main key", nameof(mainKey));
            }

            _keys = mainKey == KeyCode.None ? null : keys.ToArray();
        }

        public KeyCode MainKey => _keys == null ? KeyCode.None : _keys[0];

        public IEnumerable<KeyCode> Modifiers
        {
            get
            {
                if (_keys == null)
                {
                    yield break;
                }

                for (int i = 1; i < _keys.Length; i++)
                {
                    yield return _keys[i];
                }
            }
        }

        /// <summary>"None" for Empty, else the main key then each modifier, joined by " + ".</summary>
        public string Serialize()
        {
            if (_keys == null)
            {
                return KeyCode.None.ToString();
            }

            return string.Join(" + ", _keys);
        }

        /// <summary>Reads the Serialize form; text that does not name keys gives Empty.</summary>
        public static KeyboardShortcut Deserialize(string str)
        {
            if (string.IsNullOrWhiteSpace(str))
            {
                return Empty;
            }

            string[] parts = str.Split('+');
            var keys = new KeyCode[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                string name = parts[i].Trim();
                if (name.Length == 0 || char.IsDigit(name[0]) || name[0] == '-'
                    || !Enum.TryParse(name, true, out keys[i]) || !Enum.IsDefined(keys[i]))
                {
                    return Empty;
                }
            }

            if (keys[0] == KeyCode.None)
            {
                return Empty;
            }

            var modifiers = new KeyCode[keys.Length - 1];
            Array.Copy(keys, 1, modifiers, 0, modifiers.Length);
            return new KeyboardShortcut(keys[0], modifiers);
        }

        public bool Equals(KeyboardShortcut other)
        {
            if (MainKey != other.MainKey)
            {
                return false;
            }

            var mine = new HashSet<KeyCode>(Modifiers);
            return mine.SetEquals(other.Modifiers);
        }

        public override bool Equals(object obj) => obj is KeyboardShortcut other && Equals(other);

        public override int GetHashCode()
        {
            int hash = (int)MainKey;
            foreach (KeyCode modifier in Modifiers)
            {
                hash ^= ((int)modifier) * 397;
            }

            return hash;
        }

        public override string ToString() => Serialize();
    }
}
