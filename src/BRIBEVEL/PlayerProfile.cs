/*
 * Keeps the player id in PlayerPrefs behind an in-memory cache and raises PlayerIdChanged when a
 * new, non-empty id is stored.
 */
using System;
using UnityEngine;

namespace BRIBEVEL
{
    public static class PlayerProfile
    {
        private class PlayerInfo
        {
            private string Key { get; }

            private string currentInfo;

            public string Info
            {
                get
                {
                    // An empty cache is refilled from PlayerPrefs, so an unset key is re-read on
                    // every access.
                    if (string.IsNullOrEmpty(currentInfo))
                    {
                        currentInfo = PlayerPrefs.GetString(Key);
                    }

                    return currentInfo;
                }

                set
                {
                    // Null, empty and unchanged values are ignored, so an id can't be cleared this
                    // way and Changed fires only on a real change.
                    if (string.IsNullOrEmpty(value) || value == currentInfo)
                    {
                        return;
                    }

                    currentInfo = value;
                    PlayerPrefs.SetString(Key, value);
                    PlayerPrefs.Save();
                    Changed?.Invoke();
                }
            }

            public event Action Changed;

            public PlayerInfo(string key)
            {
                Key = key;
            }

            public bool InfoAsBool
            {
                // True only for the stored text "True"; false is stored as "False", a non-empty
                // value, so it persists.
                get => Info == bool.TrueString;
                set => Info = value.ToString();
            }
        }

        private static PlayerInfo playerId;

        public static string PlayerId
        {
            get => playerId.Info;
            set => playerId.Info = value;
        }

        public static event Action PlayerIdChanged;

        static PlayerProfile()
        {
            playerId = new PlayerInfo("BRIBEVEL.Core.PlayerProfile.PlayerId");

            playerId.Changed += () =>
            {
                PlayerIdChanged?.Invoke();
            };
        }
    }
}
